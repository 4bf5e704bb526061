using System.Configuration;
using System.Configuration.Provider;
using System.Reflection;
using System.Web.Configuration;
using NorviVik.Cache;
using NorviVik.Reflection;
using NorviVik.SQL;
using NorviVik.SQL.Interfaces;

namespace NorviVik
{
    /// <summary>
    /// Hands out sessions. On first use it reads the section NorviVik/SQLProvider, creates its
    /// default provider with the entry's ConnectionString and a ClassManager over the entry's
    /// BusinessObjectsAssembly, creates the database, its tables and procedures, and takes the
    /// cache from NorviVik.Cache.ProviderManager.
    /// </summary>
    public static class Factory
    {
        private static IProvider _Provider = null;
        private static ProviderManager _CacheManager = null;
        private static object _Lock = new object();

        public static Session CreateSession()
        {
            lock (_Lock)
            {
                if (_Provider == null)
                {
                    ProviderConfigSection cfg = (ProviderConfigSection)ConfigurationManager.GetSection("NorviVik/SQLProvider");
                    ProviderCollection Providers = new ProviderCollection();
                    ProvidersHelper.InstantiateProviders(cfg.Providers, Providers, typeof(IProvider));
                    IProvider Provider = (IProvider)Providers[cfg.DefaultProvider];
                    ProviderSettings Settings = cfg.Providers[cfg.DefaultProvider];
                    Provider.ConnectionString = Settings.Parameters["ConnectionString"];
                    Provider.ClassManager = new ClassManager(Assembly.Load(Settings.Parameters["BusinessObjectsAssembly"]));
                    Provider.Create();
                    _CacheManager = new ProviderManager();
                    _Provider = Provider;
                }
            }
            return new Session(_Provider, _CacheManager.CurrentProvider);
        }
    }
}
