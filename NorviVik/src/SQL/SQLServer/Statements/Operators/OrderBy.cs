/// <summary>
/// The order by operator
/// </summary>
namespace NorviVik.SQL.SQLServer.Statements.Operators
{
    using System;
    using System.Linq.Expressions;
    using System.Text;
    using Interfaces.SQL;
    using Enums;

    /// <summary>
    /// The Order By operator
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class OrderBy<T> : IClause<T>
    {
        /// <summary>
        /// Any nested Order bys
        /// </summary>
        protected IClause<T> _NestedOrderBy;

        /// <summary>
        /// The direction We should be ordering this in, i.e. ASC or DESC
        /// </summary>
        protected Direction _Direction;

        /// <summary>
        /// Initializes a new order by clause
        /// </summary>
        /// <param name="Expression">the column to order by</param>
        /// <param name="Direction">the direction to order the column in</param>
        /// <param name="NestedOrderBy">any nested Order by operators so we can order by multiple columns</param>
        public OrderBy(Expression<Func<T, object>> Expression, Direction Direction, IClause<T> NestedOrderBy)
            : base(Expression, Operators.Equals, null)
        {
            // A null nested clause ends the chain, so a single column produces no trailing comma.
            _NestedOrderBy = NestedOrderBy;
            _Direction = Direction;
        }

        /// <summary>
        /// Returns the formatted order by SQL
        /// </summary>
        /// <returns>the formatted order by SQL</returns>
        public override string ToString()
        {
            StringBuilder StringBuilder = new StringBuilder();
            StringBuilder.Append(_ColumnName);

            // Any direction other than Ascending produces DESC, including values added to the enum
            // later.
            if (_Direction == Direction.Ascending)
                StringBuilder.Append(" ASC");
            else
                StringBuilder.Append(" DESC");

            // The nested clause's ToString is appended recursively, so A then B gives "A ASC,B
            // DESC" with the columns in nesting order.
            if (_NestedOrderBy != null)
                StringBuilder.Append("," + _NestedOrderBy);

            return StringBuilder.ToString();
        }
    }
}
