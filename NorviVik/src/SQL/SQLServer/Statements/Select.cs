/*
 * Loads one object by its ID through stored procedures and also writes the script that creates
 * those procedures. SelectByID names the main procedure, finds the primary key column, and has
 * LoadMainClass build an instance of the derived type from the first row. It then has LoadLists
 * run one more procedure for each list column and each non-list many-to-one column. Each load step
 * opens and closes the same Helper, so they run one after another and share its command and
 * parameters. ToString writes the CREATE PROCEDURE text for the _Select and _Select_All
 * procedures, followed by each relation column's own select script.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Linq;

namespace NorviVik.SQL.SQLServer.Statements
{
    internal class Select : Interfaces.Statements.IStatement
    {
        #region Construction

        /// <summary>
        /// _Class and Columns, which every method here reads, are handed to the base constructor
        /// through Class and Manager.
        /// </summary>
        public Select(Reflection.Class Class, Reflection.ClassManager Manager) : base(Class, Manager) { }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when the main procedure finds no row. IDValue must suit the key column's
        /// type, and for an NVarChar key it must be a string, because it is cast.
        /// </summary>
        public object SelectByID(object IDValue, Utilities.SQLHelper.SQLHelper Helper)
        {
            // For a class named Customer this is "Customer_Select", the procedure that ToString
            // scripts first.
            Helper.Command = _Class.OriginalType.Name + "_Select";
            Helper.CommandType = System.Data.CommandType.StoredProcedure;
            object ReturnVal = null;            
            NorviVik.SQL.Interfaces.SQL.IDataType IDField = null;
            //find the id field
            IDField = FindIDField(IDField);
            // At least one column must be a primary key. Otherwise IDField stays null, and reading
            // IDField.Name while building the parameter throws a NullReferenceException.
            ReturnVal = LoadMainClass(IDValue, Helper, ReturnVal, IDField);
            if (ReturnVal != null)
            {
                // Lists load, and ClearChanged0 runs, only when a row was found. The derived type
                // must declare a public ClearChanged0, or GetMethod returns null and the call throws.
                ReturnVal = LoadLists(IDValue, Helper, ReturnVal, IDField);
                _Class.DerivedType.GetMethod("ClearChanged0").Invoke(ReturnVal, null);
            }
            return ReturnVal;
        }

        /// <summary>
        /// Each list column reads its rows into a new collection, and each non-list many-to-one
        /// column stores the first row's mapped ID in a field. These procedures take the ID as
        /// "@&lt;key&gt;_", with a trailing underscore, while the main procedure takes it as
        /// "@&lt;key&gt;".
        /// </summary>
        private object LoadLists(object IDValue, Utilities.SQLHelper.SQLHelper Helper, object ClassInstance, Interfaces.SQL.IDataType IDField)
        {            
            foreach (Interfaces.SQL.IDataType dt in Columns)
            {
                if (dt != null && dt is DataTypes.List)
                {

                    // The property is found by the list's DataName, but the procedure on the next
                    // line is named from dt.Name.
                    System.Reflection.PropertyInfo pi = _Class.DerivedType.GetProperty(((NorviVik.SQL.SQLServer.Statements.DataTypes.List)dt).DataName);
                    Helper.Command = dt.Name + "_Select";
                    // Without this step, the parameter from the main load or from the previous
                    // column would still be attached to the new command.
                    Helper.ClearParameters();
                    try
                    {

                        Helper.Open();
                        //add param
                        if (IDField is DataTypes.NVarChar)
                        {
                            // One parameter is added for each Size constraint. A key with no Size
                            // constraint sends no ID parameter, and a key with two sends it twice.
                            foreach (NorviVik.SQL.Interfaces.SQL.IConstraint c in IDField.Constraints)
                            {
                                if (c is NorviVik.SQL.SQLServer.Statements.Constraints.Size)
                                {
                                    Helper.AddParameter("@" + IDField.Name + "_", (string)IDValue, ((NorviVik.SQL.SQLServer.Statements.Constraints.Size)c).Length);
                                }
                            }
                        }
                        else
                        {
                            Helper.AddParameter("@" + IDField.Name + "_", IDValue, IDField.DataType);
                        }
                        Helper.ExecuteReader();
                        //create list for in memory access later
                        pi.SetValue(ClassInstance, Activator.CreateInstance(dt.Attribute.Type), null);
                        object l = pi.GetValue(ClassInstance, null);
                        while (Helper.Read())
                        {
                            // The value comes from the column named DataName plus "_", so DataName
                            // "Tags" reads the column "Tags_".
                            object o = Helper.GetParameter(((NorviVik.SQL.SQLServer.Statements.DataTypes.List)dt).DataName + "_", null);
                            // The attribute type must be generic. For a Single element type, the
                            // value is sent through its string form and float.Parse, which uses
                            // the current culture.
                            if (dt.Attribute.Type.GetGenericArguments()[0].FullName.Equals("System.Single", StringComparison.CurrentCultureIgnoreCase))
                                dt.Attribute.Type.InvokeMember("Add", System.Reflection.BindingFlags.Default | System.Reflection.BindingFlags.InvokeMethod, null, l, new object[] { float.Parse(o.ToString()) });
                            else
                                dt.Attribute.Type.InvokeMember("Add", System.Reflection.BindingFlags.Default | System.Reflection.BindingFlags.InvokeMethod, null, l, new object[] { o });
                        }
                    }
                    catch { throw; }
                    finally
                    {
                        // Closing in finally releases the connection after each column, even when
                        // the read throws.
                        Helper.Close();
                    }
                }
                else if (dt != null &&( dt is DataTypes.ManyToOneClassType))
                {
                    // List-typed many-to-one columns are skipped here, because LoadMainClass has
                    // already stored the owner's ID for them.
                    if (!dt.Attribute.Type.FullName.StartsWith("System.Collections.Generic.List", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // GetField with no binding flags finds only a public instance field. If no
                        // such field exists, fi is null, and the SetValue call below fails once a
                        // row is read.
                        System.Reflection.FieldInfo fi = _Class.DerivedType.GetField("_" + dt.Name + "IDDerived");
                        //the many to one field
                        if (((DataTypes.ManyToOneClassType)dt)._Class.OriginalType.Name.Equals(((DataTypes.ManyToOneClassType)dt)._MappedClass.OriginalType.Name))
                        {
                            // A class that maps to itself uses the _Child procedure. For example,
                            // MappedProperty "Parent" on class "Node" gives
                            // "Parent_Select_Node_Child".
                            Helper.Command = dt.Attribute.MappedProperty + "_Select_" + _Class.OriginalType.Name + "_Child";                           
                        }
                        else
                        {
                            Helper.Command = dt.Attribute.MappedProperty + "_Select_" + _Class.OriginalType.Name;
                        }
                        Helper.ClearParameters();
                        try
                        {
                            Helper.Open();
                            //add param
                            Helper.AddParameter("@" + _Class.OriginalType.Name + "_" + IDField.Name + "_", IDValue, IDField.DataType);
                            Helper.ExecuteReader();
                            // Only the first row is used. With no row, the field keeps whatever
                            // value it already had.
                            if (Helper.Read())
                            {
                                object o = null;
                                if (((DataTypes.ManyToOneClassType)dt)._Class.OriginalType.Name.Equals(((DataTypes.ManyToOneClassType)dt)._MappedClass.OriginalType.Name))
                                {
                                    // In the self-mapped case the ID is read from
                                    // "<class>0_<key>_", and otherwise from "<mapped
                                    // class>_<mapped key>_".
                                    o = Helper.GetParameter(_Class.OriginalType.Name + "0_" + IDField.Name + "_", null);
                                }
                                else
                                {
                                    o = Helper.GetParameter(((DataTypes.ManyToOneClassType)dt)._MappedClass.OriginalType.Name + "_" + ((DataTypes.ManyToOneClassType)dt).MappedIDField.Name + "_", null);
                                }
                                fi.SetValue(ClassInstance, o);
                            }
                        }
                        catch { throw; }
                        finally
                        {
                            Helper.Close();
                        }
                    }
                }
            }
            return ClassInstance;
        }

        /// <summary>
        /// Returns the first primary key column, skipping list and many-to-many columns. The
        /// argument is only returned unchanged when no column qualifies.
        /// </summary>
        private Interfaces.SQL.IDataType FindIDField(Interfaces.SQL.IDataType IDField)
        {
            foreach (Interfaces.SQL.IDataType dt in Columns)
            {
                if (dt != null && !(dt is DataTypes.List) && !(dt is DataTypes.ManyToManyClassType))
                {
                    if (dt.IsPrimaryKey)
                    {
                        IDField = dt;
                        break;
                    }
                }
            }
            return IDField;
        }

        /// <summary>
        /// Reads only the first row. When there is none, it returns the ClassInstance it was
        /// passed, which is null from SelectByID.
        /// </summary>
        private object LoadMainClass(object IDValue, Utilities.SQLHelper.SQLHelper Helper, object ClassInstance, Interfaces.SQL.IDataType IDField)
        {
            //load main class
            try
            {
                Helper.Open();   
                //add param
                if (IDField is DataTypes.NVarChar)
                {
                    foreach (Interfaces.SQL.IConstraint c in IDField.Constraints)
                    {
                        if (c is NorviVik.SQL.SQLServer.Statements.Constraints.Size)
                        {
                            Helper.AddParameter("@" + IDField.Name, (string)IDValue, ((NorviVik.SQL.SQLServer.Statements.Constraints.Size)c).Length);
                        }
                    }
                }
                else
                {
                    Helper.AddParameter("@" + IDField.Name, IDValue, IDField.DataType);
                }
                Helper.ExecuteReader();
                if (Helper.Read())
                {
                    //build the object in memory
                    ClassInstance = Activator.CreateInstance(_Class.DerivedType);
                    foreach (Interfaces.SQL.IDataType dt in Columns)
                    {
                        if (dt != null && dt is DataTypes.MapClassType)
                        {                            
                            // A mapped class is not loaded here. Its foreign key, read from the
                            // column named dt.Name, goes into the _<name>IDDerived field.
                            System.Reflection.FieldInfo fi = _Class.DerivedType.GetField("_" + dt.Name + "IDDerived");
                            fi.SetValue(ClassInstance, Helper.GetParameter(dt.Name, null));
                        }
                        else if (dt != null && dt is DataTypes.ManyToManyClassType)
                        {
                            // Many-to-many relations store the owner's own ID, so related rows can
                            // later be found by it.
                            System.Reflection.FieldInfo fi = _Class.DerivedType.GetField("_" + dt.Name + "IDDerived");
                            fi.SetValue(ClassInstance, IDValue);
                        }
                        else if (dt != null && dt is DataTypes.ManyToOneClassType)
                        {
                            //if many to one from child side is the id of the child
                            if (dt.Attribute.Type.FullName.StartsWith("System.Collections.Generic.List", StringComparison.CurrentCultureIgnoreCase))
                            {
                                System.Reflection.FieldInfo fi = _Class.DerivedType.GetField("_" + dt.Name + "IDDerived");
                                fi.SetValue(ClassInstance, IDValue);
                            }
                        }
                        else if (dt != null && !(dt is DataTypes.List))
                        {
                            //get property   
                            System.Reflection.PropertyInfo pi = _Class.DerivedType.GetProperty(dt.Name);
                            //set property
                            if (pi.PropertyType.FullName.Equals("System.Single", StringComparison.CurrentCultureIgnoreCase))
                            {
                                pi.SetValue(ClassInstance, float.Parse(Helper.GetParameter(dt.Name, null).ToString()), null);
                            }
                            else
                            {
                                pi.SetValue(ClassInstance, Helper.GetParameter(dt.Name, null), null);
                            } 
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                Helper.Close();
            }

            return ClassInstance;
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // Each statement is wrapped in N'...' for sp_executesql, so the CREATE PROCEDURE runs
            // as dynamic SQL. The closing quote is added after RETURN.
            StringBuilder sb = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + _Class.OriginalType.Name + "_Select\n");
            StringBuilder sb1 = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + _Class.OriginalType.Name + "_Select_All\n");
            StringBuilder SelectAllInLine = new StringBuilder();
            StringBuilder SelectAllFields = new StringBuilder();
            StringBuilder SelectProcs = new StringBuilder();
            string Delimiter = "";
            string InLineDelimiter = "";
            
            // Each plain column adds its own where-clause text after " WHERE ", whatever that
            // column's type produces.
            StringBuilder Where = new StringBuilder(" WHERE ");
            
            foreach (Interfaces.SQL.IDataType dt in Columns)
            {
                if (dt != null && !(dt is DataTypes.List) && !(dt is DataTypes.ManyToManyClassType) && !(dt is DataTypes.ManyToOneClassType))
                {
                    if (dt.IsPrimaryKey)
                    {
                        // Only primary key columns become procedure parameters, separated by
                        // ",\n".
                        sb.Append(Delimiter + dt.CreateStoredProcedureParameter(true, false));
                        // SelectAllFields joins key names with no delimiter, so _Select_All lists
                        // the key column only.
                        SelectAllFields.Append(dt.Name );
                        Delimiter = ",\n";
                    }
                    SelectAllInLine.Append(InLineDelimiter + dt.Name);
                    InLineDelimiter = ",";
                    Where.Append(dt.CreateStoredProcedureWhereClause());
                }
                else if (dt != null && (dt is DataTypes.List || dt is DataTypes.ManyToManyClassType || dt is DataTypes.ManyToOneClassType))
                {
                    // Relation columns add their own procedure scripts, which provide the commands
                    // that LoadLists calls.
                    SelectProcs.Append(dt.CreateSelectCommand());
                }
            }
            // The table name is the class name plus "_", so Customer reads from "Customer_".
            sb.Append("\nAS\nSELECT " + SelectAllInLine.ToString() + " FROM " + _Class.OriginalType.Name + "_" + Where.ToString() + "\nRETURN'\n");
            sb1.Append("\nAS\nSELECT " + SelectAllFields.ToString() + " FROM " + _Class.OriginalType.Name + "_\nRETURN'\n");
            
            // The order is the _Select script, then _Select_All, then every relation column's
            // select script.
            return sb.ToString() + sb1.ToString() + SelectProcs.ToString();
        }
        
        #endregion                
    }
}
