/*
 * Maps an attribute to the SQL Server Int column type and to SqlDbType.Int.
 */
using System;
using System.Data;

namespace NorviVik.SQL.SQLServer.Statements.DataTypes
{
    class Int : Interfaces.SQL.IDataType
    {
        public Int(Attribute Attribute)
            : base(Attribute)
        {
            Type = "Int";
            DataType = SqlDbType.Int;

            // An attribute marked AutoIncrement also gets an AutoIncrement constraint on the
            // column.
            if (Attribute.AutoIncrement) Constraints.Add(new SQLServer.Statements.Constraints.AutoIncrement());
        }
    }
}
