/*
 * Stores named objects in an in-memory dictionary with a case-sensitive string key, backing the
 * ICache operations.
 */
using System.Collections.Generic;
using NorviVik.Cache.Interfaces;

namespace NorviVik.Cache.Generic
{
    class GenericCache : ICache
    {
        private Dictionary<string, object> Cache = new Dictionary<string, object>();

        public override bool Exists(string Name)
        {
            return Cache.ContainsKey(Name);
        }

        /// <summary>
        /// If the name is already present, its value is replaced, so Save both inserts and updates.
        /// </summary>
        public override void Save(string Name, object Value)
        {
            if (Exists(Name))
            {
                Cache[Name] = Value;
            }
            else
                Cache.Add(Name, Value);
        }

        public override void Delete(string Name)
        {
            if (Exists(Name))
            {
                Cache.Remove(Name);
            }
        }

        public override object this[string Name]
        {
            // A name that was never saved, or has been deleted, throws KeyNotFoundException, so
            // check Exists first.
            get { return Cache[Name]; }
        }
    }
}
