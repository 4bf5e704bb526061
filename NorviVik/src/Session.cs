/*
 * Thin facade that forwards saves, selects and deletes to an IProvider and shares a cache with it.
 * Every method first checks for a provider, so a Session without one returns empty or default
 * results instead of throwing.
 */
using NorviVik.Cache.Interfaces;
using NorviVik.SQL.Enums;
using NorviVik.SQL.Interfaces;
using NorviVik.SQL.Interfaces.SQL;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace NorviVik
{
    public class Session
    {
        private IProvider _Provider = null;
        private ICache _Cache = null;

        #region Constructor

        /// <summary>
        /// Leaves the provider null, so Save returns false, Select yields default(T), the list
        /// selects give empty lists, SelectList gives null and Delete does nothing.
        /// </summary>
        public Session()
        {
        }

        internal Session(IProvider Provider, ICache Cache)
        {
            _Provider = Provider;
            _Cache = Cache;

            // Hands the cache to the provider so both share it; a null Provider throws
            // NullReferenceException here.
            _Provider.Cache = _Cache;
        }

        #endregion

        #region Methods
        
        public bool Save(object Object)
        {
            if (_Provider != null)
                return _Provider.Save(Object);

            return false;
        }

        public void Select<T>(object ID, out T Object)
        {
            if (_Provider != null)
                Object = (T)_Provider.SelectByID<T>(ID);
            else
                Object = default(T);
        }

        public void SelectAll<T>(out List<T> Object)
        {
            if (_Provider != null)
                Object = _Provider.SelectAll<T>();
            else
                Object = new List<T>();
        }

        /// <summary>
        /// Clause filters the rows and OrderBy orders them; both go to the provider unchanged.
        /// </summary>
        public void SelectWhere<T>(out List<T> Object, IClause<T> Clause, IClause<T> OrderBy)
        {
            if (_Provider != null)
                Object = _Provider.SelectWhere<T>(Clause, OrderBy);
            else
                Object = new List<T>();
        }

        public void SelectStoredProcedure<T>(out List<T> Object, string StoredProcedureName, List<IVariable> Variables)
        {
            if (_Provider != null)
                Object = _Provider.SelectStoredProcedure<T>(StoredProcedureName, Variables);
            else
                Object = new List<T>();
        }

        public void SelectSQLText<T>(out List<T> Object, string SQLText, List<IVariable> Variables)
        {
            if (_Provider != null)
                Object = _Provider.SelectSQLText<T>(SQLText, Variables);
            else
                Object = new List<T>();
        }

        public void SelectList<P,T>(object ID, out List<T> Object, string FieldName)
        {
            // Unlike the other list selects, the no-provider case yields null, so callers must
            // check the result before iterating.
            if (_Provider != null)
                Object = (List<T>)_Provider.SelectListByID<P,T>(ID, FieldName);
            else
                Object = null;

        }

        public void Delete(object Object)
        {
            if(_Provider != null)
            {
                _Provider.Delete(Object);
            }
        }



        #endregion
    }
}
