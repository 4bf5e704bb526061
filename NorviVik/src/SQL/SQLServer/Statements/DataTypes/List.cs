/*
 * Writes the scripts for a value list's table and its three procedures: Insert adds one value for
 * an owner, Select reads an owner's values, and Delete removes them all. Each CREATE PROCEDURE is
 * wrapped in sp_executesql, because SQL Server accepts it only as the first statement of a batch.
 */
using System.Data;
using NorviVik.Reflection;
using NorviVik.SQL.Interfaces.SQL;

namespace NorviVik.SQL.SQLServer.Statements.DataTypes
{
    /// <summary>
    /// A list of plain values (List&lt;string&gt;, List&lt;int&gt;, ...) kept in a table of its own, named
    /// &lt;Class&gt;_&lt;Property&gt;, one row per value: the owner's key in &lt;IDName&gt;_ and the value in
    /// &lt;DataName&gt;_, with an identity column that keeps their order.
    /// </summary>
    class List : IDataType
    {
        /// <summary>
        /// Column definitions for the owner's key and for the value, built as Reference attributes
        /// whose names end in an underscore.
        /// </summary>
        private IDataType IDColumn;
        private IDataType DataColumn;

        public List(Attribute Attribute, Class Class, ClassManager Manager)
            : base(Attribute)
        {
            // The element type, for example string for List<string>.
            System.Type ElementType = Attribute.Type.GetGenericArguments()[0];
            Name = Class.OriginalType.Name + "_" + Attribute.Name;
            IDName = Class.IDField.Name;
            IDType = GlobalFunctions.GetSQLType(Class.IDField.Type);
            DataName = Attribute.Name;
            DataType = GlobalFunctions.GetSQLType(ElementType);
            Size = Attribute.Length;
            IDColumn = GlobalFunctions.GetSQLType(new Attribute { AttributeType = AttributeType.Reference, Name = IDName + "_", Type = Class.IDField.Type, Length = Class.IDField.Length }, Class, Manager);
            DataColumn = GlobalFunctions.GetSQLType(new Attribute { AttributeType = AttributeType.Reference, Name = DataName + "_", Type = ElementType, Length = Size }, Class, Manager);
        }

        public string IDName { get; set; }

        public SqlDbType IDType { get; set; }

        public string DataName { get; set; }

        public int Size { get; set; }

        public override string CreateTableCommand()
        {
            // For Order.Notes with key ID, this gives the table Order_Notes with Order_NotesID_ as
            // identity and primary key, followed by the columns ID_ and Notes_.
            return "CREATE TABLE " + Name + "(" + Name + "ID_ int IDENTITY," + IDColumn.CreateTableCommand() + "," + DataColumn.CreateTableCommand() + ", PRIMARY KEY(" + Name + "ID_))";
        }

        public override string CreateInsertCommand()
        {
            // Each call adds one row, so a list of n values takes n calls.
            return "EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + Name + "_Insert\n" + IDColumn.CreateStoredProcedureParameter(false, true) + ",\n" + DataColumn.CreateStoredProcedureParameter(false, true)
                + "\nAS\nINSERT INTO " + Name + "(" + IDColumn.Name + "," + DataColumn.Name + ") VALUES (@" + IDColumn.Name + ",@" + DataColumn.Name + ")\nRETURN'\n";
        }

        public override string CreateSelectCommand()
        {
            // Ordering by the identity column returns an owner's values in the order their rows
            // were inserted.
            return "EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + Name + "_Select\n" + IDColumn.CreateStoredProcedureParameter(false, true)
                + "\nAS\nSELECT " + DataColumn.Name + " FROM " + Name + " WHERE " + IDColumn.Name + "=@" + IDColumn.Name + " ORDER BY " + Name + "ID_\nRETURN'\n";
        }

        public override string CreateDeleteCommand()
        {
            // The procedure takes only the owner's key, so all of that owner's values are removed
            // at once.
            return "EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + Name + "_Delete\n" + IDColumn.CreateStoredProcedureParameter(false, true)
                + "\nAS\nDELETE FROM " + Name + " WHERE " + IDColumn.Name + "=@" + IDColumn.Name + "\nRETURN'\n";
        }
    }
}
