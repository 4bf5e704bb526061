/*
 * Run first removes an object's list and link rows through Insert.DeleteLists, then calls
 * <Class>_Delete with the key read from the object. ToString's script creates that procedure ahead
 * of the list and link procedures.
 */
using System.Data;
using System.Text;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.SQL.Interfaces.Statements;
using NorviVik.SQL.SQLServer.Statements.DataTypes;
using Utilities.SQLHelper;

namespace NorviVik.SQL.SQLServer.Statements
{
	/// <summary>
	/// Deletes an object's row with its link and value-list rows. ToString produces the script
	/// for the &lt;Class&gt;_Delete procedure and those of its links and lists.
	/// </summary>
	internal class Delete : IStatement
	{
		public Delete(Reflection.Class ObjectDefinition, Reflection.ClassManager ClassManager)
			: base(ObjectDefinition, ClassManager)
		{
		}

		public override void Run(object Object, SQLHelper Helper)
		{
			new Insert(_Class, _Manager).DeleteLists(Object, Helper, Object.GetType());
			IDataType ID = Columns.Find(x => x != null && x.IsPrimaryKey);
			try
			{
				Helper.Command = _Class.OriginalType.Name + "_Delete";
				Helper.CommandType = CommandType.StoredProcedure;
				Helper.ClearParameters();
				Helper.Open();
				// GetProperty on the object's own type also finds the inherited key, so derived
				// objects returned by Select work here too.
				Helper.AddParameter("@" + ID.Name, Object.GetType().GetProperty(ID.Name).GetValue(Object, null), ID.DataType);
				Helper.ExecuteNonQuery();
			}
			finally
			{
				Helper.Close();
			}
		}

		public override string ToString()
		{
			StringBuilder Builder = new StringBuilder();
			foreach (IDataType type in Columns)
			{
				// Only the key column, when it is not itself a list or a link, yields the class's
				// own procedure; other plain columns add nothing.
				if (type != null && type.IsPrimaryKey && !(type is List) && !(type is ManyToOneClassType))
				{
					// Insert(0, …) places this procedure before any already appended, whatever the
					// column order.
					Builder.Insert(0, "EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + _Class.OriginalType.Name + "_Delete\n" + type.CreateStoredProcedureParameter(true, false)
						+ "\nAS\nDELETE FROM " + _Class.OriginalType.Name + "_ WHERE " + type.CreateStoredProcedureWhereClause() + "\nRETURN'\n");
				}
				else if (type != null && (type is List || type is ManyToOneClassType))
				{
					Builder.Append(type.CreateDeleteCommand());
				}
			}
			return Builder.ToString();
		}
	}
}
