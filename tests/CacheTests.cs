using System;
using System.Data;
using NorviVik;
using NorviVik.Cache;
using NorviVik.Cache.Generic;
using NorviVik.Cache.Interfaces;
using NorviVik.SQL.SQLServer;
using Tests.Model;
using Utilities.SQLHelper;
using Xunit;

namespace Tests
{
    public class CacheTests
    {
        private static void RenameBehindNorviVik(int ID, string Name)
        {
            SQLHelper helper = new SQLHelper("UPDATE Customer_ SET Name = @Name WHERE ID = @ID", Model.TestDatabase.ConnectionString, CommandType.Text);
            helper.AddParameter("@Name", Name, 50);
            helper.AddParameter("@ID", ID, SqlDbType.Int);
            helper.ExecuteNonQuery();
        }

        /// <summary>
        /// A select by key is served from the cache; a saved loaded object replaces its entry,
        /// a saved plain one is read again, and a deleted one removes it.
        /// </summary>
        private static void ServesSelectsFromTheCache(Session Session)
        {
            Customer customer = new Customer { Name = "Hal", Since = DateTime.Today };
            Session.Save(customer);
            Customer loaded, again;
            Session.Select(customer.ID, out loaded);
            RenameBehindNorviVik(customer.ID, "Changed behind");
            Session.Select(customer.ID, out again);
            Assert.Equal("Hal", again.Name);

            loaded.Name = "Hank";
            Session.Save(loaded);
            Session.Select(customer.ID, out again);
            Assert.Equal("Hank", again.Name);
            customer.Name = "Hugh";
            Session.Save(customer);
            Session.Select(customer.ID, out again);
            Assert.Equal("Hugh", again.Name);

            Session.Delete(again);
            Session.Select(customer.ID, out again);
            Assert.Null(again);
        }

        [Fact]
        public void WithNoCacheSectionTheASPNetCacheServesSelects()
        {
            // Factory reads its section first: once WebConfigurationManager has been used, Mono's
            // ConfigurationManager no longer sees the test assembly's .config.
            Session session = Factory.CreateSession();
            Assert.IsType<ASPNet>(new ProviderManager().CurrentProvider);
            ServesSelectsFromTheCache(session);
        }

        [Fact]
        public void GenericCacheServesSelects()
        {
            Provider provider = new Provider { ConnectionString = Model.TestDatabase.ConnectionString, ClassManager = new NorviVik.Reflection.ClassManager(typeof(Customer).Assembly) };
            ServesSelectsFromTheCache(new Session(provider, new GenericCache()));
        }
    }
}
