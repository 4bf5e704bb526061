/*
 * Loads the cache providers listed in the NorviVik/CacheProvider configuration section and exposes
 * the default one through CurrentProvider. If that load fails, it falls back to a single
 * ASPNetCache provider. The constructor does all the loading, so CurrentProvider is ready as soon
 * as an instance exists.
 */
using System.Web.Configuration;
using System.Configuration;
using System.Configuration.Provider;
using NorviVik.SQL;
using NorviVik.Cache.Interfaces;

namespace NorviVik.Cache
{
    class ProviderManager
    {
        // synclock

        private ProviderCollection _Providers = null;
        private ICache _Provider = null;

        static private object _Lock = new object();

        public ProviderManager()
        {
            LoadProviders();
        }

        private void LoadProviders()
        {
            ProviderConfigSection cfg;

            lock (_Lock)
            {
                if (_Providers == null)
                {
                    cfg = (ProviderConfigSection)WebConfigurationManager.GetSection("NorviVik/CacheProvider");
                    _Providers = new ProviderCollection();

                    try
                    {
                        ProvidersHelper.InstantiateProviders(cfg.Providers, _Providers, typeof(ICache));
                    }
                    catch
                    {
                        // Any failure, including a missing section that leaves cfg null, switches
                        // to a section built in code that holds one ASPNetCache provider, which is
                        // also made the default.
                        cfg = new ProviderConfigSection();
                        cfg.Providers.Add(new ProviderSettings("ASPNetCache", "NorviVik.Cache.ASPNet"));
                        cfg.DefaultProvider = "ASPNetCache";
                        ProvidersHelper.InstantiateProviders(cfg.Providers, _Providers, typeof(ICache));
                    }

                    // Looks up the default provider by name in whichever section succeeded.
                    _Provider = (ICache)_Providers[cfg.DefaultProvider];
                }
            }
        }

        public ICache CurrentProvider
        {
            get { return _Provider; }
        }
    }
}
