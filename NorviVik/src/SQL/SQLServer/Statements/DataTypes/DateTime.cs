/*
 * Maps an attribute to the SQL Server DateTime column type and to SqlDbType.DateTime.
 */
using System;
using System.Data;

namespace NorviVik.SQL.SQLServer.Statements.DataTypes
{
    class DateTime : Interfaces.SQL.IDataType
    {
        public DateTime(Attribute Attribute)
            : base(Attribute)
        {
            Type = "DateTime";
            DataType = SqlDbType.DateTime;
        }
    }
}
