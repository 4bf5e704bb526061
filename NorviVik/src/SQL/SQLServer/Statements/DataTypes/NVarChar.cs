/// <summary>
/// An NVarChar data type
/// </summary>
namespace NorviVik.SQL.SQLServer.Statements.DataTypes
{
    using System.Data;
    using SQL.Interfaces.SQL;
    using Constraints = SQLServer.Statements.Constraints;

    internal class NVarChar : IDataType
    {
        public NVarChar(Attribute Attribute)
            : base(Attribute)
        {
            Type = "Nvarchar";
            DataType = SqlDbType.NVarChar;
            // Inserted at index 0 so the size constraint, built from the attribute's Length, comes
            // before any constraint already in the list.
            Constraints.Insert(0, new Constraints.Size(Attribute.Length));
        }
    }
}
