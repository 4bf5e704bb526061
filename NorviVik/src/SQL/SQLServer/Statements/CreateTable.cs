using System.Collections.Generic;
using System.Linq;
using System.Text;
using NorviVik;
using NorviVik.SQL.SQLServer.Statements.DataTypes;

namespace NorviVik.SQL.SQLServer.Statements
{
    internal class CreateTable : SQL.Interfaces.Statements.IStatement
    {
        public CreateTable(Reflection.Class Class, Reflection.ClassManager Manager)
            : base(Class, Manager)
        {
        }

        public override string ToString()
        {
            // The table is named after the class's original type name plus an underscore, and the
            // whole CREATE TABLE is passed as an N'...' literal to sp_executesql.
            StringBuilder SB = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE TABLE " + _Class.OriginalType.Name + "_(");
            StringBuilder SB1 = new StringBuilder();
            // Empty before the first emitted column and "," afterwards, so columns Id and Name
            // give "(IdDef,NameDef".
            string COMMA = "";

            // Only plain columns go inside the table; null entries are skipped.
            foreach (SQL.Interfaces.SQL.IDataType T in Columns)
                if (T == null || T is List || T is ManyToManyClassType || T is ManyToOneClassType)
                    continue;
                else
                {
                    SB.Append(COMMA + T.CreateTableCommand());
                    COMMA = ",";
                }

            // List, many-to-many and many-to-one columns each become a separate sp_executesql
            // statement on its own line after the table.
            foreach (SQL.Interfaces.SQL.IDataType T in Columns)
                if (T == null || !(T is List || T is ManyToManyClassType || T is ManyToOneClassType))
                    continue;
                else
                    SB1.Append("\nEXEC dbo.sp_executesql @statement = N'" + T.CreateTableCommand() + "'");

            SB.Append(")'");

            // The table statement comes first, then the relation statements.
            return SB.ToString() + SB1.ToString();
        }
    }
}
