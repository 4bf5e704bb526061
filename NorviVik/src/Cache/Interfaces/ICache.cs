using System.Configuration.Provider;

namespace NorviVik.Cache.Interfaces
{
    /// <summary>
    /// A cache provider: objects kept under a name until deleted.
    /// </summary>
    abstract class ICache : ProviderBase
    {
        public abstract bool Exists(string Name);

        public abstract void Save(string Name, object Value);

        public abstract void Delete(string Name);

        public abstract object this[string Name] { get; }
    }
}
