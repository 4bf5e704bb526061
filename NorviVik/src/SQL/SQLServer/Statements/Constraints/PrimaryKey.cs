/*
 * Column constraint text that marks the column as the table's primary key.
 */
namespace NorviVik.SQL.SQLServer.Statements.Constraints
{
    internal class PrimaryKey : Interfaces.SQL.IConstraint
    {
        public override string ToString()
        {
            return " PRIMARY KEY";
        }
    }
}
