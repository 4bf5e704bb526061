/*
 * Serves the IProvider operations for SQL Server. Each operation resolves the mapped Class for the
 * requested or runtime type through ClassManager and passes it, with ConnectionString, to
 * SQLBuilder, which does the database work. Save, Delete and SelectByID also keep an optional
 * cache in step, keyed "TypeName_id" from the class's OriginalType name and the ID value. Create
 * and the list selects bypass the cache, and when Cache is null every cache step is skipped.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using NorviVik.SQL.Interfaces;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.Cache.Interfaces;
using NorviVik.Reflection;

namespace NorviVik.SQL.SQLServer
{
    class Provider : IProvider
    {
        private ICache _Cache;

        internal override bool Save(Object Object)
        {
            // Any exception from the lookup leaves Class null, the same as an unmapped type. Every
            // method here follows this pattern.
            NorviVik.Reflection.Class Class = null;
            try
            {
                Class = ClassManager[Object.GetType()];
            }
            catch
            {
                Class = null;
            }
            // Class still holds the exact-type lookup here. For an object whose runtime type is
            // not mapped, SQLBuilder.Save receives null; the base-type fallback below serves only
            // the cache.
            bool Result = SQLBuilder.Save(ConnectionString, Object, Class, ClassManager);
            // Only when the exact type is not mapped is its base type tried, and only on that path
            // is the cache written, under the key "TypeName_id", e.g. "Customer_42". A plain
            // object's entry is removed, so the next SelectByID reads the saved row.
            if (Class == null)
            {
                Class = ClassManager[Object.GetType().BaseType];
                if (Class != null && Cache != null)
                {
                    Type type = Object.GetType();
                    Object IDObject = type.GetProperty(Class.IDField.Name).GetValue(Object, null);
                    // The ID is read from the runtime type's property named by IDField. The stored
                    // value is whatever MakeShallowCopy returns for the object.
                    Cache.Save(Class.OriginalType.Name + "_" + IDObject.ToString(), Utilities.Reflection.MakeShallowCopy(Object, true));
                }
            }
            else if (Cache != null)
            {
                Object IDObject = Object.GetType().GetProperty(Class.IDField.Name).GetValue(Object, null);
                // Exists is checked first, so an ID that was never cached is skipped.
                if (Cache.Exists(Class.OriginalType.Name + "_" + IDObject.ToString()))
                    Cache.Delete(Class.OriginalType.Name + "_" + IDObject.ToString());
            }
            return Result;
        }

        internal override void Delete(Object Object)
        {
            NorviVik.Reflection.Class Class = null;
            try
            {
                Class = ClassManager[Object.GetType()];
            }
            catch
            {
                Class = null;
            }
            // A loaded object is of the derived type; as in Save, its class is its base type's.
            Class = Class ?? ClassManager[Object.GetType().BaseType];
            // The cache entry is removed before the row is deleted. SQLBuilder.Delete receives the
            // resolved Class, including the base-type fallback.
            if (Class != null && Cache != null)
            {
                Type type = Object.GetType();
                Object IDObject = type.GetProperty(Class.IDField.Name).GetValue(Object, null);
                if (Cache.Exists(Class.OriginalType.Name + "_" + IDObject.ToString()))
                    Cache.Delete(Class.OriginalType.Name + "_" + IDObject.ToString());
            }
            SQLBuilder.Delete(ConnectionString, Object, Class, ClassManager);
        }

        internal override void Create()
        {
            // The lazy match stops at the first ';' after the key. "Data Source=srv;Initial
            // Catalog=Shop;Integrated Security=True" gives databaseStr "Shop" and connectionStr
            // "Data Source=srv;Integrated Security=True". With no ';' after the catalog name there
            // is no match: databaseStr is empty and the string is left unchanged.
            string databaseStr = System.Text.RegularExpressions.Regex.Match(ConnectionString, "Initial Catalog=(.*?;)").Value.Replace("Initial Catalog=", "").Replace(";", "");
            string connectionStr = System.Text.RegularExpressions.Regex.Replace(ConnectionString, "Initial Catalog=(.*?;)", "");
            SQLBuilder.CreateDatabase(connectionStr, databaseStr, false);
            // Tables and stored procedures are created through the full ConnectionString, which
            // names the catalog. Types are taken in ClassManager.Keys order.
            foreach (Type type in ClassManager.Keys)
            {
                SQLBuilder.CreateTable(ConnectionString, ClassManager[type], ClassManager, false);
                SQLBuilder.CreateStoredProcedures(ConnectionString, ClassManager[type], ClassManager, false);
            }
        }

        internal override object SelectByID<T>(Object IDValue)
        {
            NorviVik.Reflection.Class Class = null;
            try
            {
                Class = ClassManager[typeof(T)];
            }
            catch
            {
                Class = null;
            }
            if (Class != null && Cache != null)
            {
                // A hit returns what the cache holds without querying the database. For T = Order
                // and ID 7, the key is "Order_7".
                if (Cache.Exists(Class.OriginalType.Name + "_" + IDValue.ToString()))
                    return Cache[Class.OriginalType.Name + "_" + IDValue.ToString()];
            }
            Object result = SQLBuilder.SelectByID(ConnectionString, IDValue, Class, ClassManager);
            // Only a non-null result is cached, so a missing row is queried again on every call.
            if (Cache != null && result != null)
            {
                Cache.Save(Class.OriginalType.Name + "_" + IDValue.ToString(), result);
            }
            return result;
        }

        internal override Object SelectListByID<T1, T2>(Object IDValue, string FieldName)
        {
            NorviVik.Reflection.Class Class = null;
            NorviVik.Reflection.Class OriginalClass = null;
            try
            {
                // T1 and T2 are looked up in one try, so an exception from either leaves both
                // null. FieldName is passed to SQLBuilder unchanged.
                Class = ClassManager[typeof(T1)];
                OriginalClass = ClassManager[typeof(T2)];
            }
            catch
            {
                Class = null;
                OriginalClass = null;
            }
            return SQLBuilder.SelectListByID<T2>(ConnectionString, IDValue, Class, OriginalClass, ClassManager, FieldName);
        }

        /// <summary>
        /// This method and the other list selects below never read or write the cache.
        /// </summary>
        internal override List<T> SelectAll<T>()
        {
            NorviVik.Reflection.Class Class = null;
            try
            {
                Class = ClassManager[typeof(T)];
            }
            catch
            {
                Class = null;
            }
            return SQLBuilder.SelectAll<T>(ConnectionString, Class, ClassManager);
        }
        /// <summary>
        /// Clause and OrderBy are passed to SQLBuilder as given.
        /// </summary>
        internal override List<T> SelectWhere<T>(IClause<T> Clause, IClause<T> OrderBy)
        {
            NorviVik.Reflection.Class Class = null;
            try
            {
                Class = ClassManager[typeof(T)];
            }
            catch
            {
                Class = null;
            }
            return SQLBuilder.SelectWhere<T>(ConnectionString, Class, ClassManager, Clause, OrderBy);
        }

        internal override List<T> SelectStoredProcedure<T>(string StoredProcedureName, List<IVariable> Variables)
        {
            NorviVik.Reflection.Class Class = null;
            try
            {
                Class = ClassManager[typeof(T)];
            }
            catch
            {
                Class = null;
            }
            return SQLBuilder.SelectStoredProcedure<T>(ConnectionString, Class, ClassManager, StoredProcedureName, Variables);
        }

        /// <summary>
        /// Null turns caching off: every cache step in this class checks Cache first.
        /// </summary>
        internal override ICache Cache
        {
            get
            {
                return _Cache;
            }
            set
            {
                _Cache = value;
            }

        }

        internal override List<T> SelectSQLText<T>(string SQLText, List<IVariable> Variables)
        {
            NorviVik.Reflection.Class Class = null;
            try
            {
                Class = ClassManager[typeof(T)];
            }
            catch
            {
                Class = null;
            }
            return SQLBuilder.SelectSQLText<T>(ConnectionString, Class, ClassManager, SQLText, Variables);
        }
    }
}
