/*
 * Saves an object to SQL Server through stored procedures named after its mapped class, and builds
 * the text that creates that class's insert procedure. Run calls the class's _Insert procedure
 * with the main columns and stores the returned key in the object's primary key property. It then
 * saves cascading related objects through a separate session, deletes and re-adds the rows of
 * relation and list columns, and finally calls the _Update procedure. Every database step shares
 * the one SQLHelper, setting its command and parameters afresh and opening and closing it around
 * its own call. The Columns descriptions and _Class drive all of this through reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using NorviVik.SQL.Interfaces.Statements;
using Utilities.SQLHelper;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.SQL.SQLServer.Statements.DataTypes;
using NorviVik.SQL.SQLServer.Statements.Constraints;

namespace NorviVik.SQL.SQLServer.Statements
{
	internal class Insert : IStatement
	{
		/// <summary>
		/// Passes the class description and class manager on to the base, which supplies the
		/// Columns and _Class used by every method here.
		/// </summary>
		public Insert(Reflection.Class ObjectDefinition, Reflection.ClassManager ClassManager)
			: base(ObjectDefinition, ClassManager)
		{

		}

		/// <summary>
		/// The order of steps matters: SetID must fill the primary key before DeleteLists and
		/// SetupLists run, because both read that property to key the relation rows they write.
		/// </summary>
		public override void Run(object Object, SQLHelper Helper)
		{
			Type t = Object.GetType();
			// A failure in the insert reaches the caller, and the steps after the finally block
			// don't run.
			try
			{
				// For a class named Person this calls the procedure Person_Insert, the one that
				// ToString generates.
				Helper.Command = _Class.OriginalType.Name + "_Insert";
				Helper.CommandType = CommandType.StoredProcedure;

				Helper.Open();
				// Parameters are added only after Open, and this Helper's parameters are not
				// cleared first, so it relies on receiving a Helper with no parameters left over.
				SetupProperties(Object, Helper, t);

				// The generated procedure ends with SELECT scope_identity() as [ID], so the first
				// column of the first row holds the new key.
				object insertValue = Helper.ExecuteScalar();
				SetID(Object, t, insertValue);
			}
			catch
			{
				throw;
			}
			finally
			{
				Helper.Close();
			}

			// Runs after the connection is closed, because related objects are saved through their
			// own session and not through this Helper.
			CascadeSave(Object, t);
			DeleteLists(Object, Helper, t); // DELETE the list first, then re-add it to the database
			SetupLists(Object, Helper, t);
			// The main row is written a second time, so foreign key IDs of referenced objects that
			// CascadeSave may have saved only just now reach the table; at insert time
			// SetupProperties read those IDs before the cascade.
			UpdateMainProperties(Object, t, Helper);
		}

		/// <summary>
		/// Delete the list of objects in the database before readding them.
		/// </summary>
		/// <param name="Object">The object whose lists are deleted.</param>
		/// <param name="Helper">The Helper instance.</param>
		/// <param name="ObjectType">The Type of the Object passed in.</param>
		internal void DeleteLists(object Object, SQLHelper Helper, Type ObjectType)
		{
			// The owner's key, read from the property named by the class's ID field, is the only
			// parameter for every delete call below.
			object IDValue = ObjectType.GetProperty(_Class.IDField.Name).GetValue(Object, null);

			#region Many-To-Many

			// Columns that are null or of any other kind are skipped, so only relation and list
			// columns cause a delete.
			foreach (IDataType type in Columns)
			{
                if (type != null && type is ManyToManyClassType)
                {
                    
                    try
                    {
                        // For a relation property mapped as Orders on class Customer whose ID
                        // field is ID, this calls Orders_Delete_Customer with the parameter
                        // @Customer_ID_.
                        Helper.Command = type.Attribute.MappedProperty + "_Delete_" + _Class.OriginalType.Name;
                        Helper.CommandType = CommandType.StoredProcedure;
                        // Clearing is needed because the shared Helper still holds the parameters
                        // of the previous call.
                        Helper.ClearParameters();

                        Helper.Open();
                        Helper.AddParameter("@" + _Class.OriginalType.Name + "_" + ((ManyToManyClassType)type).IDField.Name + "_", IDValue, ((ManyToManyClassType)type).IDField.DataType);
                        Helper.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        Helper.Close();
                    }
                }
                else if (type != null && type is ManyToOneClassType)
                {
                    try
                    {
                        Helper.Command = type.Attribute.MappedProperty + "_Delete_" + _Class.OriginalType.Name;
                        Helper.CommandType = CommandType.StoredProcedure;
                        Helper.ClearParameters();

                        Helper.Open();
                        Helper.AddParameter("@" + _Class.OriginalType.Name + "_" + ((ManyToOneClassType)type).IDField.Name + "_", IDValue, ((ManyToOneClassType)type).IDField.DataType);
                        Helper.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        Helper.Close();
                    }
                }
                else if (type != null && type is List)
                {
                    try
                    {
                        // List columns use their own name, so a list named Person_Tags calls
                        // Person_Tags_Delete with @{IDName}_ typed by the list's IDType.
                        Helper.Command = type.Name + "_Delete";
                        Helper.CommandType = CommandType.StoredProcedure;
                        Helper.ClearParameters();

                        Helper.Open();
                        Helper.AddParameter("@" + ((List)type).IDName + "_", IDValue, ((List)type).IDType);
                        Helper.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        Helper.Close();
                    }
                }
			}

			#endregion
		}

		protected void UpdateMainProperties(object Object, Type ObjectType, SQLHelper Helper)
		{
			try
			{
				// Uses the same Helper after DeleteLists, so the old parameters are cleared before
				// the columns are added again.
				Helper.Command = _Class.OriginalType.Name + "_Update";
				Helper.ClearParameters();

				Helper.Open();
				foreach (IDataType type in Columns)
				{
                    // A mapped-class column stores the referenced object's key, which is read from
                    // that object through the mapped class's ID field.
                    if (type != null && type is MapClassType)
                    {
                        MapClassType column = (MapClassType)type;
                        object obj = ObjectType.GetProperty(column.Name).GetValue(Object, null);
                        if (obj != null)
                        {
                            Type t = obj.GetType();
                            object o = t.GetProperty(column.MappedClass.IDField.Name).GetValue(obj, null);

                            Helper.AddParameter("@" + column.Name, o, column.MappedDataType.DataType);
                        }
                        else
                        { 
                            // With no referenced object an Int key is sent as 0 and a
                            // UniqueIdentifier key as Guid.Empty; any other key type gets no
                            // parameter at all.
                            if(column.MappedDataType.DataType == SqlDbType.Int )
                                Helper.AddParameter("@" + column.Name, 0, column.MappedDataType.DataType);
                            else if( column.MappedDataType.DataType == SqlDbType.UniqueIdentifier)
                                Helper.AddParameter("@" + column.Name, Guid.Empty, column.MappedDataType.DataType);
                        }
                    }
                    else if (type != null && ( !(type is List) && !(type is ManyToManyClassType) && !(type is ManyToOneClassType)))
					{
						PropertyInfo prop = ObjectType.GetProperty(type.Name);
						object value = prop.GetValue(Object, null);

						// Unlike SetupProperties, the primary key is passed here as well, as the
						// plain parameter in the else branch.
						if (type is NVarChar && !type.IsPrimaryKey)
						{
							// Only the first Size constraint is used; an NVarChar column with no
							// Size constraint gets no parameter, and a non-string value fails the
							// cast.
							foreach (IConstraint constraint in type.Constraints)
							{
								if (constraint is Size)
								{
									Helper.AddParameter("@" + type.Name, (string)value, ((Size)constraint).Length);
									break;
								}
							}
						}
						else
						{
							Helper.AddParameter("@" + type.Name, value, type.DataType);
						}
					}
				}

				Helper.ExecuteNonQuery();
			}
			catch
			{
				throw;
			}
			finally
			{
				Helper.Close();
			}
		}

		/// <summary>
		/// Saves related objects marked for cascade with a new session from Factory, element by
		/// element for collections, before their IDs are written to relation rows.
		/// </summary>
		protected void CascadeSave(Object Object, Type ObjectType)
		{
			Session session = Factory.CreateSession();

			foreach (IDataType type in Columns)
			{
				// Every column is read here, including plain ones marked for cascade, whose
				// property value is then saved as a single object.
				if (type.Attribute.Cascade)
				{
					PropertyInfo prop = ObjectType.GetProperty(type.Name);
					object obj = prop.GetValue(Object, null);

					if (obj != null)
					{
						if (type is ManyToManyClassType)
						{
							Type t = obj.GetType();

							// Collections are read through the Item indexer and Count properties
							// by reflection, so any type with an int indexer named Item and an int
							// Count works; a Count of 0 saves nothing.
							PropertyInfo indexProperty = t.GetProperty("Item");
							PropertyInfo countProperty = t.GetProperty("Count");

							int collectionCount = (int)countProperty.GetValue(obj, null);

							for (int i = 0; i < collectionCount; i++)
							{
								object tmp = indexProperty.GetValue(obj, new Object[] { i });
								session.Save(tmp);
							}
						}
						else if (type is ManyToOneClassType && type.Attribute.Type.FullName.StartsWith("System.Collections.Generic.List", StringComparison.CurrentCultureIgnoreCase))
						{
							Type t = obj.GetType();

							PropertyInfo indexProperty = t.GetProperty("Item");
							PropertyInfo countProperty = t.GetProperty("Count");

							int collectionCount = (int)countProperty.GetValue(obj, null);

							for (int i = 0; i < collectionCount; i++)
							{
								object tmp = indexProperty.GetValue(obj, new Object[] { i });
								session.Save(tmp);
							}
						}
						else
						{
							session.Save(obj);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds one row per related element through the relation's _Insert procedure, after
		/// DeleteLists has removed the old rows.
		/// </summary>
		protected void SetupLists(object Object, SQLHelper Helper, Type ObjectType)
		{
			foreach (IDataType type in Columns)
			{
                if (type != null && type is ManyToOneClassType)
                {
                    ManyToOneClassType obj = (ManyToOneClassType)type;

                    // The owner's key is looked up by the ID field name of the relation's own
                    // class, which is what fills the owner's parameter in every call below.
                    PropertyInfo prop = ObjectType.GetProperty(obj._Class.IDField.Name);
                    object id = prop.GetValue(Object, null); // THIS Object

                    // Set once for the whole column; each element only clears and replaces the
                    // parameters.
                    Helper.Command = type.Attribute.MappedProperty + "_Insert";

                    // A List-typed many-to-one writes one row per element, while any other
                    // declared type is treated as a single reference and writes at most one row.
                    if (type.Attribute.Type.FullName.StartsWith("System.Collections.Generic.List", StringComparison.CurrentCultureIgnoreCase))
                    {
                        PropertyInfo list = ObjectType.GetProperty(type.Attribute.Name);
                        object value = list.GetValue(Object, null);

                        if (value != null)
                        {
                            Type t = value.GetType();

                            PropertyInfo indexProperty = t.GetProperty("Item");
                            PropertyInfo countProperty = t.GetProperty("Count");

                            int collectionCount = (int)countProperty.GetValue(value, null);

                            Type classType = obj._MappedClass.OriginalType;
                            // Each element's key is read with the mapped class's ID property, so
                            // every element must be of that class.
                            PropertyInfo idProperty = classType.GetProperty(obj._MappedClass.IDField.Name);

                            for (int i = 0; i < collectionCount; i++)
                            {
                                object tmp = indexProperty.GetValue(value, new Object[] { i });
                                object primaryKeyValue = idProperty.GetValue(tmp, null);

                                try
                                {
                                    Helper.Open();
                                    Helper.ClearParameters();

                                    // When a class relates to itself both parameters would share
                                    // one name, so the owner takes the suffix 0 and the element 1:
                                    // for class Node with ID field ID that gives @Node0_ID_ and
                                    // @Node1_ID_.
                                    if (obj._MappedClass.OriginalType.Name.Equals(obj._Class.OriginalType.Name))
                                    {
                                        Helper.AddParameter("@" + obj._Class.OriginalType.Name + "0_" + obj._Class.IDField.Name + "_", id, obj.IDField.DataType);
                                        Helper.AddParameter("@" + obj._MappedClass.OriginalType.Name + "1_" + obj._MappedClass.IDField.Name + "_", primaryKeyValue, obj.MappedIDField.DataType);
                                    }
                                    else
                                    {
                                        // For different classes, Customer and Order with ID fields
                                        // named ID, the parameters are @Customer_ID_ and
                                        // @Order_ID_.
                                        Helper.AddParameter("@" + obj._Class.OriginalType.Name + "_" + obj._Class.IDField.Name + "_", id, obj.IDField.DataType);
                                        Helper.AddParameter("@" + obj._MappedClass.OriginalType.Name + "_" + obj._MappedClass.IDField.Name + "_", primaryKeyValue, obj.MappedIDField.DataType);
                                    }
                                    Helper.ExecuteNonQuery();
                                }
                                catch
                                {
                                    throw;
                                }
                                finally
                                {
                                    // The connection is opened and closed once per element, so
                                    // each row is a separate call.
                                    Helper.Close();
                                }
                            }
                        }
                    }
                    else
                    {
                        PropertyInfo list = ObjectType.GetProperty(type.Attribute.Name);
                        object value = list.GetValue(Object, null);

                        // A null reference writes no row.
                        if (value != null)
                        {
                            Type classType = obj._MappedClass.OriginalType;
                            PropertyInfo idProperty = classType.GetProperty(obj._MappedClass.IDField.Name);
                            object primaryKeyValue = idProperty.GetValue(value, null);

                            try
                            {
                                Helper.Open();
                                Helper.ClearParameters();

                                // In this single-reference branch the owner takes the suffix 1 and
                                // the referenced object 0, the reverse of the list branch.
                                if (obj._MappedClass.OriginalType.Name.Equals(obj._Class.OriginalType.Name))
                                {
                                    Helper.AddParameter("@" + obj._Class.OriginalType.Name + "1_" + obj._Class.IDField.Name + "_", id, obj.IDField.DataType);
                                    Helper.AddParameter("@" + obj._MappedClass.OriginalType.Name + "0_" + obj._MappedClass.IDField.Name + "_", primaryKeyValue, obj.MappedIDField.DataType);
                                }
                                else
                                {
                                    Helper.AddParameter("@" + obj._Class.OriginalType.Name + "_" + obj._Class.IDField.Name + "_", id, obj.IDField.DataType);
                                    Helper.AddParameter("@" + obj._MappedClass.OriginalType.Name + "_" + obj._MappedClass.IDField.Name + "_", primaryKeyValue, obj.MappedIDField.DataType);
                                }
                                Helper.ExecuteNonQuery();
                            }
                            catch
                            {
                                throw;
                            }
                            finally
                            {
                                Helper.Close();
                            }
                        }
                    }
                }
                else if (type != null && type is ManyToManyClassType)
				{
					// Many-to-many columns follow the same steps as the list form of many-to-one:
					// one _Insert call per element, with the same naming of parameters.
					ManyToManyClassType obj = (ManyToManyClassType)type;

					PropertyInfo prop = ObjectType.GetProperty(obj._Class.IDField.Name);
					object id = prop.GetValue(Object, null); // THIS Object

					Helper.Command = type.Attribute.MappedProperty + "_Insert";

					PropertyInfo list = ObjectType.GetProperty(type.Attribute.Name);
					object value = list.GetValue(Object, null);

					if (value != null)
					{
						Type t = value.GetType();

						PropertyInfo indexProperty = t.GetProperty("Item");
						PropertyInfo countProperty = t.GetProperty("Count");

						int collectionCount = (int)countProperty.GetValue(value, null);

						Type classType = obj._MappedClass.OriginalType;
						PropertyInfo idProperty = classType.GetProperty(obj._MappedClass.IDField.Name);

						for (int i = 0; i < collectionCount; i++)
						{
							object tmp = indexProperty.GetValue(value, new Object[] { i });
							object primaryKeyValue = idProperty.GetValue(tmp, null);

							try
							{
								Helper.Open();
                                Helper.ClearParameters();

                                if (obj._MappedClass.OriginalType.Name.Equals(obj._Class.OriginalType.Name))
                                {
                                    Helper.AddParameter("@" + obj._Class.OriginalType.Name + "0_" + obj._Class.IDField.Name + "_", id, obj.IDField.DataType);
                                    Helper.AddParameter("@" + obj._MappedClass.OriginalType.Name + "1_" + obj._MappedClass.IDField.Name + "_", primaryKeyValue, obj.MappedIDField.DataType);
                                }
                                else
                                {
                                    Helper.AddParameter("@" + obj._Class.OriginalType.Name + "_" + obj._Class.IDField.Name + "_", id, obj.IDField.DataType);
                                    Helper.AddParameter("@" + obj._MappedClass.OriginalType.Name + "_" + obj._MappedClass.IDField.Name + "_", primaryKeyValue, obj.MappedIDField.DataType);
                                }
                                Helper.ExecuteNonQuery();
							}
							catch
							{
								throw;
							}
							finally
							{
								Helper.Close();
							}
						}
					}
				}
				else if (type != null && type is List)
				{
					List obj = (List)type;

					// A list column stores simple values: IDName names the owner's key property
					// and the parameter that carries it, and DataName names the parameter for each
					// value.
					string IDName = obj.IDName;
					SqlDbType IDType = obj.IDType;
					string DataName = obj.DataName;
					SqlDbType DataType = obj.DataType;
					int Size = obj.Size;

					PropertyInfo prop = ObjectType.GetProperty(IDName);
					object id = prop.GetValue(Object, null); // THIS Object

					Helper.Command = type.Name + "_Insert";

					PropertyInfo list = ObjectType.GetProperty(type.Attribute.Name);
					object value = list.GetValue(Object, null);

					if (value != null)
					{
						Type t = value.GetType();

						PropertyInfo indexProperty = t.GetProperty("Item");
						PropertyInfo countProperty = t.GetProperty("Count");

						int collectionCount = (int)countProperty.GetValue(value, null);

						for (int i = 0; i < collectionCount; i++)
						{
							try
							{
								Helper.Open();
								Helper.ClearParameters();

								Helper.AddParameter("@" + IDName + "_", id, IDType);
								// NVarChar values are cast to string and sized by the list's Size;
								// any other type is sent with its own SqlDbType.
								if (DataType == SqlDbType.NVarChar)
									Helper.AddParameter("@" + DataName + "_", (string)indexProperty.GetValue(value, new Object[] { i }), Size);
								else
									Helper.AddParameter("@" + DataName + "_", indexProperty.GetValue(value, new Object[] { i }), DataType);

								Helper.ExecuteNonQuery();
							}
							catch
							{
								throw;
							}
							finally
							{
								Helper.Close();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the _Insert parameters from the object's current property values, in the same way
		/// as UpdateMainProperties, except that the primary key is left out because the key comes
		/// back from the call.
		/// </summary>
		private void SetupProperties(Object Object, SQLHelper Helper, Type ObjectType)
		{
			foreach (IDataType type in Columns)
			{
                if (type != null && type is MapClassType)
                {
                    MapClassType column = (MapClassType)type;
                    object obj = ObjectType.GetProperty(column.Name).GetValue(Object, null);
                    if (obj != null)
                    {
                        Type t = obj.GetType();
                        object o = t.GetProperty(column.MappedClass.IDField.Name).GetValue(obj, null);

                        Helper.AddParameter("@" + column.Name, o, column.MappedDataType.DataType);
                    }
                    else
                    {
                        if (column.MappedDataType.DataType == SqlDbType.Int)
                            Helper.AddParameter("@" + column.Name, 0, column.MappedDataType.DataType);
                        else if (column.MappedDataType.DataType == SqlDbType.UniqueIdentifier)
                            Helper.AddParameter("@" + column.Name, Guid.Empty, column.MappedDataType.DataType);
                    }
                }
                else if (type != null && (!(type is List) && !(type is ManyToManyClassType) && !(type is ManyToOneClassType)))
				{
					PropertyInfo prop = ObjectType.GetProperty(type.Name);
					object value = prop.GetValue(Object, null);

					if (type is NVarChar && !type.IsPrimaryKey)
					{
						foreach (IConstraint constraint in type.Constraints)
						{
							if (constraint is Size)
							{
								// The first Size constraint sets the parameter length; with none,
								// the column gets no parameter.
								Helper.AddParameter("@" + type.Name, (string)value, ((Size)constraint).Length);
								break;
							}
						}
					}
					else
					{
						// A primary key of any other type is skipped here too, so no key column is
						// ever sent to _Insert.
						if(!type.IsPrimaryKey)
							Helper.AddParameter("@" + type.Name, value, type.DataType);
					}
				}
			}
		}

		/// <summary>
		/// Writes the value returned by _Insert into the first plain primary key column only, then
		/// stops at break.
		/// </summary>
		private void SetID(Object Object, Type ObjectType, Object IDValue)
		{
			foreach (IDataType type in Columns)
			{
				if (type != null && (!(type is List) && !(type is ManyToManyClassType) && !(type is ManyToOneClassType)) && type.IsPrimaryKey)
				{
					PropertyInfo prop = ObjectType.GetProperty(type.Name);

					// The value goes through ToString, so a numeric scope_identity result such as
					// 42 becomes "42" and then the int 42.
					if (type is Int)
					{
						// A null IDValue throws here, and Run passes that exception on.
						prop.SetValue(Object, int.Parse(IDValue.ToString()), null);
					}
					else if (type is UniqueIdentifier)
					{
						// The Guid constructor needs text in a GUID format and throws a
						// FormatException for anything else, such as a numeric value.
						prop.SetValue(Object, new Guid(IDValue.ToString()), null);
					}
					break;
				}
			}
		}

		public override string ToString()
		{
			// The procedure text sits inside one N'...' literal run by sp_executesql, since CREATE
			// PROCEDURE must be the first statement of its batch.
			StringBuilder Builder = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + _Class.OriginalType.Name + "_Insert\n");
			StringBuilder InsertBuilder = new StringBuilder();

			// prefix and namePrefix stay empty for the first column that has parameter text and
			// become separators afterwards, so no list starts with a comma.
			string prefix = "";
			string namePrefix = "";

			StringBuilder columnNamesBuilder = new StringBuilder();
			StringBuilder parameterNamesBuilder = new StringBuilder();

			foreach (IDataType type in Columns)
			{
                if (type != null && (!(type is List) && !(type is ManyToManyClassType) && !(type is ManyToOneClassType)))
                {
                    // Columns whose parameter text is empty are left out of the parameter list,
                    // the column list and the value list.
                    if (!string.IsNullOrEmpty(type.CreateStoredProcedureParameter(false, true)))
                    {
                        Builder.Append(prefix + type.CreateStoredProcedureParameter(false, true));
                        columnNamesBuilder.Append(namePrefix + type.Name);
                        parameterNamesBuilder.Append(namePrefix + "@" + type.Name);

                        prefix = ",\n";
                        namePrefix = ",";
                    }
                }
                else if (type != null && (type is List || type is ManyToManyClassType || type is ManyToOneClassType))
				{
					// Each relation or list column adds its own command text, joined with a
					// leading space after the main procedure.
					InsertBuilder.Append(" " + type.CreateInsertCommand());
				}
			}
			// For a class Person with columns Name and Age this gives INSERT INTO
			// Person_(Name,Age) VALUES (@Name,@Age), followed by the SELECT scope_identity() row
			// that Run reads back.
			Builder.Append("\nAS\nINSERT INTO " + _Class.OriginalType.Name + "_(" + columnNamesBuilder.ToString() + ") VALUES (" + parameterNamesBuilder.ToString() + ")\nSELECT scope_identity() as [ID]\nRETURN'\n");
			return Builder.ToString() + InsertBuilder.ToString();
		}
	}
}
