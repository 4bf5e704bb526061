/*
 * Maps an attribute to SQL Server's uniqueidentifier type, which holds Guid values, both as script
 * text and as parameter type.
 */
using System.Data;

namespace NorviVik.SQL.SQLServer.Statements.DataTypes
{
    class UniqueIdentifier : Interfaces.SQL.IDataType
    {
        public UniqueIdentifier(Attribute Attribute)
            : base(Attribute)
        {
            Type = "UniqueIdentifier";
            DataType = SqlDbType.UniqueIdentifier;
        }
    }
}
