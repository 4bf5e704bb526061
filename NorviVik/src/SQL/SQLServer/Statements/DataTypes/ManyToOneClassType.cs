/*
 * Generates SQL Server text for a link table that stores pairs of identifiers, one from an owning
 * class and one from the class its attribute refers to. It also generates sp_executesql batches
 * that create insert, delete and select stored procedures over that table. The constructor
 * resolves the referenced class and builds SQL types for both identifier fields with their
 * constraints removed; every command method then reads those two types and the two classes. When
 * both classes have the same type name, columns get 0_ and 1_ suffixes so the two identifier
 * columns stay distinct, and delete and select filter on those two columns of the single class
 * instead of emitting one procedure per class.
 */
using System.Collections.Generic;
using System.Text;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.Reflection;
namespace NorviVik.SQL.SQLServer.Statements.DataTypes
{
    class ManyToOneClassType : IDataType
    {
        /// <summary>
        /// SQL type of the owning class's identifier, built in the constructor with its constraints
        /// cleared.
        /// </summary>
        private IDataType _idField;
        /// <summary>
        /// SQL type of the referenced class's identifier, built and cleared the same way as
        /// _idField.
        /// </summary>
        private IDataType _mappedIDField;
        /// <summary>
        /// Owning class; its type name prefixes the first identifier column and parameter names.
        /// </summary>
        public Class _Class = null;
        /// <summary>
        /// Referenced class resolved from the attribute's type; compared by type name with _Class
        /// to detect a self reference.
        /// </summary>
        public Class _MappedClass = null;
        public ClassManager _Manager = null;
        public ManyToOneClassType(Attribute Attribute, Class Class, ClassManager Manager) : base(Attribute)
        {
            System.Type type = null;
            // A List<T> attribute maps to its element type T, so a collection and a single
            // reference both yield a link to T; the test is a case-insensitive prefix match on the
            // full type name.
            if (Attribute.Type.FullName.StartsWith("System.Collections.Generic.List", System.StringComparison.CurrentCultureIgnoreCase)){
                type = Attribute.Type.GetGenericArguments()[0];
            }
            else{
                type = Attribute.Type;
            }
            // Looks up the referenced class in the manager by runtime type.
            Class c = Manager[type];
            _Class = Class;
            _Manager = Manager;
            _MappedClass = c;
            MappedIDField = GlobalFunctions.GetSQLType(c.IDField, c, Manager);
            IDField= GlobalFunctions.GetSQLType(Class.IDField, Class, Manager);
            // Clearing constraints here means the column and parameter text produced later carries
            // none of the constraints attached to the source identifier types.
            IDField.Constraints.Clear();
            MappedIDField.Constraints.Clear();
        }
        public IDataType IDField
        {
            get { return _idField; }
            set { _idField = value; }
        }
        public IDataType MappedIDField
        {
            get { return _mappedIDField; }
            set { _mappedIDField = value; }
        }
        public override string CreateTableCommand()
        {
            // The table is named after the attribute's MappedProperty and gets its own identity
            // key column, so the same pair of identifiers may appear in more than one row.
            StringBuilder cmd = new StringBuilder("CREATE TABLE " + this.Attribute.MappedProperty + "(" + Name + "ID_ int IDENTITY,");
            // Equal type names mean a class linking to itself, and the column names would collide
            // without the 0_/1_ suffixes.
            if (_Class.OriginalType.Name.Equals(_MappedClass.OriginalType.Name)){
                // Every space in the definition becomes "_ ", so a definition such as "ID int" for
                // class Person yields the column "Person0_ID_ int".
                cmd.Append(_Class.OriginalType.Name + "0_" + this.IDField.CreateTableCommand().Replace(" ", "_ ") + ",");
                cmd.Append(_MappedClass.OriginalType.Name + "1_" + this.MappedIDField.CreateTableCommand().Replace(" ", "_ "));
            }
            else{
                // For an Order linking to a Customer, the columns become Order_ID_ and
                // Customer_ID_ when each identifier definition reads "ID int".
                cmd.Append(_Class.OriginalType.Name + "_" + this.IDField.CreateTableCommand().Replace(" ", "_ ") + ",");
                cmd.Append(_MappedClass.OriginalType.Name + "_" + this.MappedIDField.CreateTableCommand().Replace(" ", "_ "));
            }
            cmd.Append(", PRIMARY KEY(" + Name + "ID_)");
            cmd.Append(")");
            return cmd.ToString();
        }
        public override string CreateInsertCommand()
        {
            // The procedure text sits inside an N'...' literal passed to sp_executesql; the
            // trailing RETURN' closes that literal.
            StringBuilder cmd = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + this.Attribute.MappedProperty + "_Insert\n");
            if (_Class.OriginalType.Name.Equals(_MappedClass.OriginalType.Name))
            {
                // Prefixing "@" and then replacing spaces turns a parameter such as "@ID int" into
                // "@Person0_ID_ int", matching the column name built in CreateTableCommand.
                cmd.Append(this.IDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _Class.OriginalType.Name + "0_").Replace(" ", "_ ") + ",\n");
                cmd.Append(this.MappedIDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _MappedClass.OriginalType.Name + "1_").Replace(" ", "_ "));
                cmd.Append("\nAS\nINSERT INTO " + this.Attribute.MappedProperty + "(");
                // Column and parameter names are rebuilt from IDField.Name with the same prefixes
                // and trailing underscore, so they must stay in step with the table definition.
                cmd.Append(_Class.OriginalType.Name + "0_" + IDField.Name + "_,"); 
                cmd.Append(_MappedClass.OriginalType.Name + "1_" + MappedIDField.Name + "_) VALUES (");
                cmd.Append("@" + _Class.OriginalType.Name + "0_" + IDField.Name + "_,");
                cmd.Append("@" + _MappedClass.OriginalType.Name + "1_" + MappedIDField.Name + "_)\nRETURN'\n");
            }
            else{
                cmd.Append(this.IDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _Class.OriginalType.Name + "_").Replace(" ", "_ ") + ",\n");
                cmd.Append(this.MappedIDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _MappedClass.OriginalType.Name + "_").Replace(" ", "_ "));
                cmd.Append("\nAS\nINSERT INTO " + this.Attribute.MappedProperty + "(");
                cmd.Append(_Class.OriginalType.Name + "_" + IDField.Name + "_,");
                cmd.Append(_MappedClass.OriginalType.Name + "_" + MappedIDField.Name + "_) VALUES (");
                cmd.Append("@" + _Class.OriginalType.Name + "_" + IDField.Name + "_,");
                cmd.Append("@" + _MappedClass.OriginalType.Name + "_" + MappedIDField.Name + "_)\nRETURN'\n");
            }
            return cmd.ToString();
        }
        public override string CreateDeleteCommand()
        {
            // The procedure name ends with the owning class name so that each side of a link gets
            // its own delete procedure.
            StringBuilder cmd = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + this.Attribute.MappedProperty + "_Delete_" + _Class.OriginalType.Name + "\n");
            if (_Class.OriginalType.Name.Equals(_MappedClass.OriginalType.Name))
            {
                // In the self-reference case the parameter uses the plain "_" prefix, without 0 or
                // 1, because one value is matched against both columns.
                cmd.Append(this.IDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _Class.OriginalType.Name + "_").Replace(" ", "_ "));
                cmd.Append("\nAS\nDELETE FROM " + this.Attribute.MappedProperty + " WHERE ");
                cmd.Append(_Class.OriginalType.Name + "0_" + IDField.Name + "_=");
                cmd.Append("@" + _Class.OriginalType.Name + "_" + IDField.Name + "_");
                // The OR removes every row where the given identifier appears on either side of
                // the self link.
                cmd.Append(" OR ");
                cmd.Append(_Class.OriginalType.Name + "1_" + IDField.Name + "_=");
                cmd.Append("@" + _Class.OriginalType.Name + "_" + IDField.Name + "_\nRETURN'\n");
            }
            else{
                // A second procedure, named after the referenced class, deletes by the referenced
                // identifier column instead.
                StringBuilder cmd2 = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + this.Attribute.MappedProperty + "_Delete_" + _MappedClass.OriginalType.Name + "\n");
                cmd.Append(this.IDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _Class.OriginalType.Name + "_").Replace(" ", "_ "));
                cmd2.Append(this.MappedIDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _MappedClass.OriginalType.Name + "_").Replace(" ", "_ "));
                cmd.Append("\nAS\nDELETE FROM " + this.Attribute.MappedProperty + " WHERE ");
                cmd2.Append("\nAS\nDELETE FROM " + this.Attribute.MappedProperty + " WHERE ");
                cmd.Append(_Class.OriginalType.Name + "_" + IDField.Name + "_=");
                cmd.Append("@" + _Class.OriginalType.Name + "_" + IDField.Name + "_\nRETURN'\n");
                cmd2.Append(_MappedClass.OriginalType.Name + "_" + MappedIDField.Name + "_=");
                cmd2.Append("@" + _MappedClass.OriginalType.Name + "_" + MappedIDField.Name + "_\nRETURN'\n");
                // Both CREATE PROCEDURE batches are returned in one string, each as its own EXEC
                // statement.
                cmd.Append(cmd2.ToString());
            }
            return cmd.ToString();
        }
        public override string CreateSelectCommand()
        {
            StringBuilder cmd = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + this.Attribute.MappedProperty + "_Select_" + _Class.OriginalType.Name + "\n");
            // For a self reference, the first procedure returns rows where the identifier is on
            // the 0_ side.
            if (_Class.OriginalType.Name.Equals(_MappedClass.OriginalType.Name)){
                cmd = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + this.Attribute.MappedProperty + "_Select_" + _Class.OriginalType.Name + "\n");
                cmd.Append(this.IDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _Class.OriginalType.Name + "_").Replace(" ", "_ "));
                cmd.Append("\nAS\nSELECT ");
                cmd.Append(_Class.OriginalType.Name + "0_" + IDField.Name + "_,"); 
                cmd.Append(_MappedClass.OriginalType.Name + "1_" + MappedIDField.Name + "_ FROM ");
                cmd.Append(this.Attribute.MappedProperty + " WHERE ");
                cmd.Append(_Class.OriginalType.Name + "0_" + IDField.Name + "_=");
                cmd.Append("@" + _Class.OriginalType.Name + "_" + IDField.Name + "_");
                cmd.Append("\nRETURN'\n");
                // The _Child procedure matches the same parameter against the 1_ column, returning
                // the links in which the given object is the referenced one.
                cmd.Append("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + this.Attribute.MappedProperty + "_Select_" + _Class.OriginalType.Name + "_Child\n");
                cmd.Append(this.IDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _Class.OriginalType.Name + "_").Replace(" ", "_ "));
                cmd.Append("\nAS\nSELECT ");
                cmd.Append(_Class.OriginalType.Name + "0_" + IDField.Name + "_,");
                cmd.Append(_MappedClass.OriginalType.Name + "1_" + MappedIDField.Name + "_ FROM ");
                cmd.Append(this.Attribute.MappedProperty + " WHERE ");
                cmd.Append(_Class.OriginalType.Name + "1_" + IDField.Name + "_=");
                cmd.Append("@" + _Class.OriginalType.Name + "_" + IDField.Name + "_\nRETURN'\n");
            }
            else{
                // For distinct classes, each side gets a select procedure filtered by its own
                // identifier column; both return the same two columns.
                StringBuilder cmd2 = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + this.Attribute.MappedProperty + "_Select_" + _MappedClass.OriginalType.Name + "\n");
                cmd.Append(this.IDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _Class.OriginalType.Name + "_").Replace(" ", "_ "));
                cmd2.Append(this.MappedIDField.CreateStoredProcedureParameter(false, true).Replace("@", "@" + _MappedClass.OriginalType.Name + "_").Replace(" ", "_ "));
                cmd.Append("\nAS\nSELECT ");
                cmd.Append(_Class.OriginalType.Name + "_" + IDField.Name + "_,");
                cmd.Append(_MappedClass.OriginalType.Name + "_" + MappedIDField.Name + "_ FROM ");
                cmd.Append(this.Attribute.MappedProperty + " WHERE ");
                cmd.Append(_Class.OriginalType.Name + "_" + IDField.Name + "_=");
                cmd.Append("@" + _Class.OriginalType.Name + "_" + IDField.Name + "_");
                cmd2.Append("\nAS\nSELECT ");
                cmd2.Append(_Class.OriginalType.Name + "_" + IDField.Name + "_,");
                cmd2.Append(_MappedClass.OriginalType.Name + "_" + MappedIDField.Name + "_ FROM ");
                cmd2.Append(this.Attribute.MappedProperty + " WHERE ");
                cmd2.Append(_MappedClass.OriginalType.Name + "_" + MappedIDField.Name + "_=");
                cmd2.Append("@" + _MappedClass.OriginalType.Name + "_" + MappedIDField.Name + "_");
                cmd.Append("\nRETURN'\n");
                cmd2.Append("\nRETURN'\n");
                // Both procedure batches are concatenated so the caller receives them as one
                // string.
                cmd.Append(cmd2.ToString());
            }
            return cmd.ToString();
        }
    }
}
