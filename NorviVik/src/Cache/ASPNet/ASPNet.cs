/*
 * Keeps named objects in HttpRuntime.Cache, which every request of the application shares, and
 * serves the ICache calls from it.
 */
using System.Web;
using NorviVik.Cache.Interfaces;

namespace NorviVik.Cache
{
    /// <summary>
    /// Keeps objects in ASP.NET's application cache.
    /// </summary>
    class ASPNet : ICache
    {
        public override bool Exists(string Name)
        {
            // An entry that was never saved, or one the cache has evicted, reads as null and so
            // reports false.
            return HttpRuntime.Cache[Name] != null;
        }

        public override void Save(string Name, object Value)
        {
            HttpRuntime.Cache.Insert(Name, Value);
        }

        public override void Delete(string Name)
        {
            HttpRuntime.Cache.Remove(Name);
        }

        public override object this[string Name]
        {
            get { return HttpRuntime.Cache[Name]; }
        }
    }
}
