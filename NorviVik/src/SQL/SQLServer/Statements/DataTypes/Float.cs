/*
 * Maps an attribute to SQL Server's float type, both as script text and as parameter type.
 */
using System.Data;

namespace NorviVik.SQL.SQLServer.Statements.DataTypes
{
    class Float : Interfaces.SQL.IDataType
    {
        public Float(Attribute Attribute)
            : base(Attribute)
        {
            Type = "Float";
            DataType = SqlDbType.Float;
        }
    }
}
