/*
 * Builds table schema for class T from fluent property mappings. ID, Reference, Map, ManyToOne and
 * ManyToMany each create an Attribute and pass it to AddAttribute, which records it in Properties
 * and adds a column to T's own table at once only for IDs and non-collection references.
 * SetupStructure runs later against a Database and adds the foreign-key columns and join tables
 * that depend on other mapped tables. That pass looks tables up by type name plus "_" and reads
 * their first primary key, so the referenced tables, and this class's ID column, must exist before
 * it runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using NorviVik.SQL.DataClasses;
using Utilities;
using Utilities.SQL;
using Utilities.SQL.DataClasses;
using NorviVik.Interfaces;
using NorviVik.SQL.Helpers;
using Utilities.Security;
using Table = NorviVik.SQL.DataClasses.Table;
using Column = NorviVik.SQL.DataClasses.Column;
using Database = Utilities.SQL.DataClasses.Database;
namespace NorviVik.Mappings
{
    public class ClassMapping<T> : IClassMap<T>, IAttributeMap
    {
        private List<Attribute> _Properties;

        public List<Attribute> Properties
        {
            get { return _Properties; }
            set { _Properties = value; }
        }

        private List<Attribute> _IDProperties;

        public List<Attribute> IDProperties
        {
            get { return _IDProperties; }
            set { _IDProperties = value; }
        }

        private Table _AssociatedTable;

        public Table AssociatedTable
        {
            get { return _AssociatedTable; }
            set { _AssociatedTable = value; }
        }

        /// <summary>
        /// Creates the three collections only when missing, so any mapping call can come first. The
        /// table is named after T plus "_" (Customer gives "Customer_") and is built with a null
        /// database.
        /// </summary>
        private void Setup()
        {
            if (Properties == null)
            {
                Properties = new List<Attribute>();
            }
            if (AssociatedTable == null)
            {
                AssociatedTable = new Table(typeof(T).Name + "_", null);
            }
            if (IDProperties == null)
            {
                IDProperties = new List<Attribute>();
            }
        }
        /// <summary>
        /// Takes the property name from the lambda, then looks up its type by that name. For a
        /// property Name this gives DerivedFieldName "_NameDerived". Every attribute goes into
        /// Properties, but only IDs and non-collection references get a column here; Map,
        /// ManyToOne, ManyToMany and collection references get theirs in SetupStructure.
        /// </summary>
        private void AddAttribute(Attribute Property, System.Linq.Expressions.Expression<System.Func<T, Object>> Expression)
        {
            this.Setup();
            Property.Name=Reflection.GetPropertyName<T>(Expression);
            Property.Type=Reflection.GetPropertyType<T>(Property.Name);
            Property.DerivedFieldName = "_" + Property.Name + "Derived";
            this.Properties.Add(Property);
            Column col;
            // A reference whose type is IEnumerable is skipped here and later gets its own table
            // in SetupStructure.
            if (Property.MappingType == AttributeType.Reference&& !Reflection.IsIEnumerable(Property.Type))
            {
                
                // Column name is the property name plus "_", e.g. Name gives "Name_", with the SQL
                // type mapped from the property type and the length given to Reference.
                col = new Column(Property.Name + "_", GlobalFunctions.GetSQLType(Property.Type).ToString(), Property.Length, true, false, false, false, false, "", "", "", AssociatedTable);
                Property.AssociatedTable = col;
                AssociatedTable.Columns.Add(col);
            }
            else if (Property.MappingType == AttributeType.ID)
            {
                // Passes the AutoIncrement flag through, and the attribute is also kept in
                // IDProperties alongside Properties.
                col = new Column(Property.Name + "_", GlobalFunctions.GetSQLType(Property.Type).ToString(), Property.Length, false, Property.AutoIncrement, true, true, false, "", "", "", AssociatedTable);
                Property.AssociatedTable = col;
                AssociatedTable.Columns.Add(col);
                IDProperties.Add(Property);
            }
            
        }
        public void ID(Expression<Func<T, object>> expression, bool AutoIncrement)
        {
            Attribute Property = new Attribute();
            Property.MappingType = AttributeType.ID;
            Property.AutoIncrement = AutoIncrement;
            Property.Cascade = false;
            AddAttribute(Property, expression);
        }
        /// <summary>
        /// Length 0 is passed on to the column for this overload.
        /// </summary>
        public void Reference(Expression<Func<T, object>> expression)
        {
            Attribute Property = new Attribute();
            Property.MappingType = AttributeType.Reference;
            Property.Length = 0;
            Property.Cascade = false;
            AddAttribute(Property, expression);
        }
        public void Reference(Expression<Func<T, object>> expression, int Length)
        {
            Attribute Property = new Attribute();
            Property.MappingType = AttributeType.Reference;
            Property.Length = Length;
            Property.Cascade = false;
            AddAttribute(Property, expression);
        }

        public void Map(System.Linq.Expressions.Expression<System.Func<T, Object>> expression, String MappedProperty, bool Cascade)
        {
            Attribute Property = new Attribute();
            Property.MappingType = AttributeType.Map;
            Property.Cascade = Cascade;
            AddAttribute(Property, expression);
        }

        /// <summary>
        /// MappedProperty is stored as the name of the join table that SetupStructure reuses or
        /// creates.
        /// </summary>
        public void ManyToOne(System.Linq.Expressions.Expression<System.Func<T, Object>> expression, String MappedProperty, bool Cascade)
        {
            Attribute Property = new Attribute();
            Property.MappingType = AttributeType.ManyToOne;
            Property.MappedTable = MappedProperty;
            Property.Cascade = Cascade;
            AddAttribute(Property, expression);
        }



        public void ManyToMany(System.Linq.Expressions.Expression<System.Func<T, Object>> expression, String MappedProperty, bool Cascade)
        {
            Attribute Property = new Attribute();
            Property.MappingType = AttributeType.ManyToMany;
            Property.MappedTable = MappedProperty;
            Property.Cascade = Cascade;
            AddAttribute(Property, expression);
        }


        /// <summary>
        /// Walks Properties in declaration order. Each branch adds columns either to this class's
        /// table or to a new table added to Database.
        /// </summary>
        public void SetupStructure(Database Database)
        {
            foreach (Attribute att in Properties)
            {
                // A collection reference becomes a child table named T_Property, e.g.
                // "Customer_Emails", holding an int key "ID_0", a value column typed from the
                // element type, and a column pointing back to the owner.
                if (att.MappingType == AttributeType.Reference && Reflection.IsIEnumerable(att.Type))
                {
                    att.MappedTable = typeof(T).Name + "_" + att.Name;
                    Table table = new Table(att.MappedTable, Database);
                    att.AssociatedTable = table;
                    Column col = new Column("ID_0", SqlDbType.Int.ToString(), 0, false, true, true, true, false, "", "", "", table);
                    table.Columns.Add(col);
                    col = new Column(att.Name, GlobalFunctions.GetSQLType(att.Type.GetGenericArguments()[0]).ToString(), att.Length, false, false, false, false, false, "", "", "", table);
                    table.Columns.Add(col);
                    // The indexer needs this class's table already registered in Database under T
                    // plus "_". Only PrimaryKeys[0] is used, so just the first ID takes part.
                    Table tab = (Table)Database[typeof(T).Name + "_"];
                    Column tabCol = (Column)tab.PrimaryKeys[0];
                    // The back-reference column name joins table name and key name, e.g.
                    // "Customer_" and "ID_" give "Customer_ID_"; type and length come from that
                    // key.
                    col = new Column(tab.Name + tabCol.Name, tabCol.DataType.ToString(), tabCol.Length, false, false, false, false, false, tabCol.ParentTable.Name, tabCol.Name, "", table);
                    table.Columns.Add(col);
                    Database.Tables.Add(table);

                }
                else if (att.MappingType == AttributeType.Map)
                {

                    // The mapped type's table must already be in Database; its first primary key
                    // decides the new column's type and length.
                    Table tab = (Table)Database[att.Type.Name + "_"];
                    Column tabCol = (Column)tab.PrimaryKeys[0];
                    // The foreign key goes into this class's own table, e.g. type Address and
                    // property Home give "Address_Home_ID".
                    Column col = new Column(att.Type.Name + "_" + att.Name + "_ID", tabCol.DataType.ToString(), tabCol.Length, true, false, false, false, false,tab.Name, tabCol.Name, "", AssociatedTable);
                    att.AssociatedTable = col;
                    AssociatedTable.Columns.Add(col);


                }
                else if (att.MappingType == AttributeType.ManyToOne || att.MappingType == AttributeType.ManyToMany)
                {
                    // Cleared first so the null check below tells whether a table with the
                    // MappedTable name already exists. When both sides of a relationship use the
                    // same name, the table is built once and the later side just links to it.
                    att.AssociatedTable = null;
                    foreach (Table t in Database.Tables)
                    {
                        if (t.Name == att.MappedTable)
                        {
                            att.AssociatedTable = t;
                            break;
                        }
                    }
                    if (att.AssociatedTable == null)
                    {
                        Table table = new Table(att.MappedTable, Database);
                        att.AssociatedTable = table;
                        // Each new join table gets an int key column named "ID_".
                        Column col = new Column("ID_" , SqlDbType.Int.ToString(), 0, false, true, true, true, false, "", "", "", table);
                        table.Columns.Add(col);
                        Type type;
                        // For a collection, the generic element type decides which table the join
                        // points to, e.g. List<Order> looks up "Order_".
                        if (Reflection.IsIEnumerable(att.Type))
                        {
                            type = att.Type.GetGenericArguments()[0];
                            Table tab = (Table)Database[type.Name + "_"];
                            Column tabCol = (Column)tab.PrimaryKeys[0];
                            col = new Column(type.Name + "_" + tabCol.Name, tabCol.DataType.ToString(), tabCol.Length, false, false, false, false, false, tab.Name, tabCol.Name, "", table);
                            table.Columns.Add(col);
                        }
                        else
                        {
                            type = att.Type;
                            Table tab = (Table)Database[type.Name + "_"];
                            Column tabCol = (Column)tab.PrimaryKeys[0];
                            col = new Column(type.Name + "_" + tabCol.Name, tabCol.DataType.ToString(), tabCol.Length, false, false, false, false, false, tab.Name, tabCol.Name, "", table);
                            table.Columns.Add(col);

                        }
                        // Requires this class's table to have a primary key, so an ID must be
                        // mapped before SetupStructure runs.
                        Column col2 = (Column)this.AssociatedTable.PrimaryKeys[0];
                        Column col3 = new Column(typeof(T).Name + "_" + col2.Name, col2.DataType.ToString(), col2.Length, false, false, false, false, false, this.AssociatedTable.Name, col2.Name, "", table);
                        table.Columns.Add(col3);

                        // Only a newly built join table is added; a found one is left as it is.
                        Database.Tables.Add(table);
                    }
                }


            }
        }
    
    }
   

}
