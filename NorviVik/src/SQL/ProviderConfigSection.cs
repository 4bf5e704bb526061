namespace NorviVik.SQL
{
    using System;
    using System.Configuration;

    /// <summary>
    /// A custom section of the web.config that allows our web application to have custom sections defined
    /// </summary>
    public class ProviderConfigSection : ConfigurationSection
    {
        /// <summary>
        /// This maps the "Providers" child element of the section. The configuration system creates
        /// it, so the getter only casts the stored value.
        /// </summary>
        [ConfigurationProperty("Providers")]
        public ProviderSettingsCollection Providers { get { return (ProviderSettingsCollection)this["Providers"]; } }

        /// <summary>
        /// Stores the default provider to use
        /// </summary>
        [ConfigurationProperty("DefaultProvider", DefaultValue = "SQLServer")]
        [StringValidator(MinLength = 1)]
        public String DefaultProvider
        {
            get { return (String)this["DefaultProvider"]; }
            set { this["DefaultProvider"] = value; }
        }
    }
}
