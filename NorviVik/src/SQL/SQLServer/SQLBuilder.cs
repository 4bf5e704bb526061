using System;
using System.Collections.Generic;
using System.Data;
using NorviVik.Reflection;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.SQL.SQLServer.Statements;
using NorviVik.SQL.SQLServer.Statements.DataTypes;
using Utilities.SQLHelper;

namespace NorviVik.SQL.SQLServer
{
    /// <summary>
    /// Runs the statements for the provider, each through its own SQLHelper. A null Class is
    /// taken from the object's base type, as objects that Select returns are of the derived
    /// type.
    /// </summary>
    internal static class SQLBuilder
    {
        /// <summary>
        /// An object whose key still holds its type's default is inserted; any other is
        /// updated. Gives whether the object has a key afterwards.
        /// </summary>
        public static bool Save(string ConnectionString, object Object, Class Class, ClassManager Manager)
        {
            Class = Class ?? Manager[Object.GetType().BaseType];
            if (Class == null)
                return false;
            using (SQLHelper Helper = new SQLHelper("", ConnectionString, CommandType.StoredProcedure))
            {
                if (IsDefault(Object, Class))
                    new Insert(Class, Manager).Run(Object, Helper);
                else
                    new Update(Class, Manager).Run(Object, Helper);
            }
            return !IsDefault(Object, Class);
        }

        public static void Delete(string ConnectionString, object Object, Class Class, ClassManager Manager)
        {
            Class = Class ?? Manager[Object.GetType().BaseType];
            using (SQLHelper Helper = new SQLHelper("", ConnectionString, CommandType.StoredProcedure))
                new Delete(Class, Manager).Run(Object, Helper);
        }

        /// <summary>
        /// With ThrowOnError false, a database, table or procedure that exists already is left as
        /// it is and the error is ignored.
        /// </summary>
        public static void CreateDatabase(string ConnectionString, string Database, bool ThrowOnError)
        {
            Execute(ConnectionString, "CREATE DATABASE " + Database, ThrowOnError);
        }

        public static void CreateTable(string ConnectionString, Class Class, ClassManager Manager, bool ThrowOnError)
        {
            using (SQLHelper Helper = new SQLHelper("", ConnectionString, CommandType.Text))
            {
                try
                {
                    new CreateTable(Class, Manager).Run(null, Helper);
                }
                catch
                {
                    if (ThrowOnError)
                        throw;
                }
            }
        }

        public static void CreateStoredProcedures(string ConnectionString, Class Class, ClassManager Manager, bool ThrowOnError)
        {
            Execute(ConnectionString, new Insert(Class, Manager).ToString(), ThrowOnError);
            Execute(ConnectionString, new Select(Class, Manager).ToString(), ThrowOnError);
            Execute(ConnectionString, new Update(Class, Manager).ToString(), ThrowOnError);
            Execute(ConnectionString, new Delete(Class, Manager).ToString(), ThrowOnError);
        }

        public static object SelectByID(string ConnectionString, object IDValue, Class Class, ClassManager Manager)
        {
            using (SQLHelper Helper = new SQLHelper("", ConnectionString, CommandType.StoredProcedure))
                return new Select(Class, Manager).SelectByID(IDValue, Helper);
        }

        /// <summary>
        /// The T objects linked to the Class object with key IDValue through its member
        /// FieldName, read from the link procedure that selects by the Class side.
        /// </summary>
        public static List<T> SelectListByID<T>(string ConnectionString, object IDValue, Class Class, Class OriginalClass, ClassManager Manager, string FieldName)
        {
            ManyToOneClassType Link = (ManyToOneClassType)new Select(Class, Manager).Columns.Find(x => x != null && x.Name == FieldName);
            string Owner = Class.OriginalType.Name;
            string Linked = OriginalClass.OriginalType.Name + (Owner == OriginalClass.OriginalType.Name ? "1_" : "_") + Link.MappedIDField.Name + "_";
            using (SQLHelper Helper = new SQLHelper(Link.Attribute.MappedProperty + "_Select_" + Owner, ConnectionString, CommandType.StoredProcedure))
            {
                Helper.AddParameter("@" + Owner + "_" + Link.IDField.Name + "_", IDValue, Link.IDField.DataType);
                return Load<T>(Helper, Linked);
            }
        }

        public static List<T> SelectAll<T>(string ConnectionString, Class Class, ClassManager Manager)
        {
            return SelectStoredProcedure<T>(ConnectionString, Class, Manager, Class.OriginalType.Name + "_Select_All", new List<IVariable>());
        }

        /// <summary>
        /// Selects the keys from the class's table; Clause adds its condition and parameter,
        /// OrderBy its ORDER BY text. Either may be null.
        /// </summary>
        public static List<T> SelectWhere<T>(string ConnectionString, Class Class, ClassManager Manager, IClause<T> Clause, IClause<T> OrderBy)
        {
            using (SQLHelper Helper = new SQLHelper("SELECT " + Class.IDField.Name + " FROM " + Class.OriginalType.Name + "_", ConnectionString, CommandType.Text))
            {
                if (Clause != null)
                    Clause.SetupSQL(Helper, Class);
                if (OrderBy != null)
                    Helper.Command += " ORDER BY " + OrderBy.ToString();
                return Load<T>(Helper, Class.IDField.Name);
            }
        }

        public static List<T> SelectStoredProcedure<T>(string ConnectionString, Class Class, ClassManager Manager, string StoredProcedureName, List<IVariable> Variables)
        {
            using (SQLHelper Helper = new SQLHelper("", ConnectionString, CommandType.StoredProcedure))
                return new SelectStoredProcedure(Class, Manager).Select<T>(Helper, Variables, StoredProcedureName);
        }

        public static List<T> SelectSQLText<T>(string ConnectionString, Class Class, ClassManager Manager, string SQLText, List<IVariable> Variables)
        {
            using (SQLHelper Helper = new SQLHelper("", ConnectionString, CommandType.Text))
                return new SelectSQLText(Class, Manager).Select<T>(Helper, Variables, SQLText);
        }

        /// <summary>
        /// Runs the helper's command and loads, through a session, the object whose key each
        /// row holds in IDColumn.
        /// </summary>
        private static List<T> Load<T>(SQLHelper Helper, string IDColumn)
        {
            Session Session = Factory.CreateSession();
            List<T> Result = new List<T>();
            try
            {
                Helper.Open();
                Helper.ExecuteReader();
                while (Helper.Read())
                {
                    T Object;
                    Session.Select(Helper.GetParameter(IDColumn, null), out Object);
                    Result.Add(Object);
                }
            }
            finally
            {
                Helper.Close();
            }
            return Result;
        }

        private static bool IsDefault(object Object, Class Class)
        {
            object ID = Object.GetType().GetProperty(Class.IDField.Name).GetValue(Object, null);
            return ID == null || (ID.GetType().IsValueType && ID.Equals(Activator.CreateInstance(ID.GetType())));
        }

        private static void Execute(string ConnectionString, string Script, bool ThrowOnError)
        {
            using (SQLHelper Helper = new SQLHelper(Script, ConnectionString, CommandType.Text))
            {
                try
                {
                    Helper.Open();
                    Helper.ExecuteNonQuery();
                }
                catch
                {
                    if (ThrowOnError)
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
