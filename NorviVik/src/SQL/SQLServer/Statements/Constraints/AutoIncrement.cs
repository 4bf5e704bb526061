/*
 * Column constraint text that makes SQL Server number the column itself.
 */
namespace NorviVik.SQL.SQLServer.Statements.Constraints
{
    internal class AutoIncrement : Interfaces.SQL.IConstraint
    {
        public override string ToString()
        {
            return " IDENTITY";
        }
    }
}
