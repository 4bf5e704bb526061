namespace NorviVik.SQL.Interfaces.SQL
{
    using System;
    using System.Data;
    using System.Linq.Expressions;
    using NorviVik.Reflection;
    using NorviVik.SQL.Enums;
    using NorviVik.SQL.SQLServer.Statements;
    using Utilities.SQLHelper;

    /// <summary>
    /// An interface for operators, etc.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IClause<T>
    {
        /// <summary>
        /// The constraint We need to used to compare the data types with
        /// </summary>
        protected Operators _Constraint;

        /// <summary>
        /// The column name being used in this operator
        /// </summary>
        protected string _ColumnName = "";

        /// <summary>
        /// The column type of the data in this operator
        /// </summary>
        protected Type _ColumnType = null;

        /// <summary>
        /// The value of this operator
        /// </summary>
        protected object _Value = null;

        /// <summary>
        /// If we joined the column name with a table, this is where we append that information
        /// </summary>
        internal string AppendedString { get; set; }

        /// <summary>
        /// An abstract method to setup SQL from the clause
        /// i.e. for an example the OrderBy operator.
        /// It needs to execute part of the SELECT statement
        /// to order the results. What We do is send the details
        /// of the query, to the clause so it can manipulate the query
        /// directly (and not return a string).
        /// </summary>
        /// <param name="Helper">the helper</param>
        /// <param name="Class">the meta data of the class being modified</param>
        internal virtual void SetupSQL(SQLHelper Helper, Class Class)
        {
            // Appends "WHERE <column> <operator> @<column>" and binds the value; Between binds the
            // two items of a two-item array as @<column>0 and @<column>1.
            string Column = AppendedString + _ColumnName;
            string Parameter = "@" + _ColumnName;
            SqlDbType Type = GlobalFunctions.GetSQLType(_ColumnType);
            if (_Constraint == Operators.Between)
            {
                Array Values = (Array)_Value;
                Helper.AddParameter(Parameter + "0", Values.GetValue(0), Type);
                Helper.AddParameter(Parameter + "1", Values.GetValue(1), Type);
                Helper.Command += " WHERE " + Column + " BETWEEN " + Parameter + "0 AND " + Parameter + "1";
            }
            else
            {
                Helper.AddParameter(Parameter, _Value, Type);
                Helper.Command += " WHERE " + Column + " " + new[] { "=", "<", ">", "<=", ">=", "<>", "LIKE" }[(int)_Constraint] + " " + Parameter;
            }
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        public IClause()
        {
        }

        /// <summary>
        /// Allows the Expressions to be inserted into the IClause to allow them to be typed
        /// </summary>
        /// <param name="Expression">The expression to split, to get the actual column name</param>
        /// <param name="Constraint">The constraint the data should be compared against</param>
        /// <param name="Value">The value the data should be compared against</param>
        public IClause(Expression<Func<T, object>> Expression, Operators Constraint, object Value)
        {
            // With a null expression the column name stays empty and the type stays null, but the
            // constraint and value are still stored.
            if (Expression != null)
            {
                // If the expression's node is a convert type, it means We should have an unary expression to deal with it
                if (Expression.Body.NodeType == ExpressionType.Convert)
                {
                    // Value-type properties are boxed to object, so the body reads like
                    // "Convert(x.Age)" (under Mono "Convert(x.Age, Object)"). Stripping the wrapper
                    // and keeping the text after the last dot gives "Age". Every ")" is removed, so
                    // a body that calls a method also loses its closing parentheses.
                    _ColumnName = Expression.Body.ToString().Replace("Convert(", "").Replace(")", "").Split(',')[0];
                    string[] Split = _ColumnName.Split(new[] { "." }, StringSplitOptions.None);
                    _ColumnName = Split[Split.Length - 1];

                    // The column type is taken from the operand, because the body's own type after
                    // the conversion is always object.
                    UnaryExpression UnaryExpression = (UnaryExpression)Expression.Body;
                    _ColumnType = UnaryExpression.Operand.Type;
                }
                else
                {
                    // Reference-type members need no boxing, so the body is the member access
                    // itself, and "x.Address.City" gives "City".
                    _ColumnName = Expression.Body.ToString();
                    string[] Split = _ColumnName.Split(new[] { "." }, StringSplitOptions.None);
                    // A body with no dot yields a single element, so the whole body text becomes
                    // the column name.
                    _ColumnName = Split[Split.Length - 1];
                    _ColumnType = Expression.Body.Type;
                }
            }

            _Constraint = Constraint;
            _Value = Value;
        }
    }
}
