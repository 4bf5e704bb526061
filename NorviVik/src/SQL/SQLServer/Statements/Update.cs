using System;
using System.Text;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.SQL.SQLServer.Statements.DataTypes;
using Utilities.SQLHelper;

namespace NorviVik.SQL.SQLServer.Statements
{
	/// <summary>
	/// Saves an object that is stored already: the steps of Insert after the insert itself.
	/// ToString produces the script for the &lt;Class&gt;_Update procedure.
	/// </summary>
	internal class Update : Insert
	{
		public Update(Reflection.Class ObjectDefinition, Reflection.ClassManager ClassManager)
			: base(ObjectDefinition, ClassManager)
		{
		}

		public override void Run(object Object, SQLHelper Helper)
		{
			Type t = Object.GetType();
			// Lists that load on first read are read before their link rows are deleted.
			foreach (IDataType type in Columns)
				if (type is ManyToOneClassType)
					t.GetProperty(type.Name).GetValue(Object, null);
			CascadeSave(Object, t);
			DeleteLists(Object, Helper, t);
			SetupLists(Object, Helper, t);
			UpdateMainProperties(Object, t, Helper);
		}

		public override string ToString()
		{
			StringBuilder Builder = new StringBuilder("EXEC dbo.sp_executesql @statement = N'CREATE PROCEDURE dbo." + _Class.OriginalType.Name + "_Update\n");
			StringBuilder Set = new StringBuilder();
			string Where = "";
			string prefix = "";
			string setPrefix = "";

			foreach (IDataType type in Columns)
			{
				if (type != null && !(type is List) && !(type is ManyToOneClassType))
				{
					Builder.Append(prefix + type.CreateStoredProcedureParameter(true, true));
					prefix = ",\n";
					if (type.IsPrimaryKey)
						Where = type.CreateStoredProcedureWhereClause();
					else
					{
						Set.Append(setPrefix + type.Name + "=@" + type.Name);
						setPrefix = ",";
					}
				}
			}
			Builder.Append("\nAS\nUPDATE " + _Class.OriginalType.Name + "_ SET " + Set.ToString() + " WHERE " + Where + "\nRETURN'\n");
			return Builder.ToString();
		}
	}
}
