/*
 * Maps an attribute to the SQL Server bit column type and to SqlDbType.Bit.
 */
using System;
using System.Data;

namespace NorviVik.SQL.SQLServer.Statements.DataTypes
{
    class Bit : Interfaces.SQL.IDataType
    {
        public Bit(Attribute Attribute)
            : base(Attribute)
        {
            Type = "bit";
            DataType = SqlDbType.Bit;
        }
    }
}
