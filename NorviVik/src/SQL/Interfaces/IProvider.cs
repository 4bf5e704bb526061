using NorviVik.Cache.Interfaces;
using NorviVik.Reflection;
using NorviVik.Settings;
using NorviVik.SQL.Interfaces.SQL;
using System;
using System.Collections.Generic;
using System.Configuration.Provider;

namespace NorviVik.SQL.Interfaces
{
	/// <summary>
	/// Provides methods for interacting with data
	/// </summary>
	abstract class IProvider : ProviderBase
	{
		#region Public methods

		/// <summary>
		/// Gets or sets the class manager for DTOs
		/// </summary>
		public ClassManager ClassManager { get; set; }

		/// <summary>
		/// Gets or sets the settings manager for DTOs
		/// </summary>
		public SettingsManager SettingsManager { get; set; }

		#endregion

		#region Private

		internal abstract bool Save(object Object);

		internal abstract void Delete(object Object);

		internal abstract void Create();

		internal abstract object SelectByID<T>(object IDValue);

		/// <summary>
		/// T1 and T2 are both supplied by the caller; the ID is matched against the column named by
		/// FieldName, so it need not be a primary key.
		/// </summary>
		internal abstract object SelectListByID<T1, T2>(object ID, string FieldName);

		/// <summary>
		/// Both clauses share the element type T, so a filter and an ordering built for one mapped
		/// class cannot be combined with a query for another.
		/// </summary>
		internal abstract List<T> SelectWhere<T>(IClause<T> Clause, IClause<T> OrderBy);

		internal abstract List<T> SelectStoredProcedure<T>(string StoredProcedureName, List<IVariable> Variables);

		internal abstract List<T> SelectSQLText<T>(string SQLText, List<IVariable> Variables);

		internal abstract List<T> SelectAll<T>();

		/// <summary>
		/// Internal, so only code in this assembly can swap the provider's cache.
		/// </summary>
		internal abstract ICache Cache { get; set; }

		public string ConnectionString { get; set; }
		#endregion
	}
}
