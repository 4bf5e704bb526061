/*
 * Runs xUnit tests of NorviVik's sessions and providers against the Customer class of Tests.Model.
 * Most tests use a session from Factory.CreateSession; some build a Provider directly on
 * TestDatabase.ConnectionString, and one uses a bare Session. All of them write to the same
 * database and none clears it, so the tests compare keys with each other and counts before and
 * after, rather than expect fixed keys or totals. The last test calls GlobalFunctions directly and
 * checks the SQL Server types and T-SQL fragments it makes for columns, procedure parameters and
 * where clauses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorviVik;
using System.Data;
using NorviVik.SQL.Enums;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.SQL.SQLServer;
using NorviVik.SQL.SQLServer.Statements;
using Tests.Model;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        private static Customer NewCustomer(string Name)
        {
            // Every value is one whose round trip can be compared exactly: the time has whole
            // seconds, 2.75 and 0.5 are exact in binary, and a fresh Guid tells rows apart.
            return new Customer { Name = Name, Active = true, Since = new DateTime(2020, 5, 17, 8, 30, 15), Score = 2.75, Rate = 0.5f, Code = Guid.NewGuid() };
        }

        [Fact]
        public void SaveGivesConsecutiveKeysAndSelectGivesEveryValueBack()
        {
            Session session = Factory.CreateSession();
            Customer first = NewCustomer("Ada"), second = NewCustomer("Bob");
            Assert.True(session.Save(first));
            Assert.True(session.Save(second));
            // Holds only because nothing else is saved between the two calls and the key grows by
            // one per insert.
            Assert.Equal(first.ID + 1, second.ID);

            Customer loaded;
            session.Select(second.ID, out loaded);
            Assert.IsAssignableFrom<Customer>(loaded);
            // Select gives an object of a type derived from Customer, not a Customer itself; the
            // model's virtual properties let such a type override them.
            Assert.NotEqual(typeof(Customer), loaded.GetType());
            // Comparing as object arrays also compares boxed types, so Rate must come back as a
            // float and ID as an int, not as a double or a long.
            Assert.Equal(new object[] { second.ID, "Bob", true, second.Since, 2.75, 0.5f, second.Code },
                new object[] { loaded.ID, loaded.Name, loaded.Active, loaded.Since, loaded.Score, loaded.Rate, loaded.Code });
        }

        [Fact]
        public void SavingALoadedOrSavedObjectUpdatesItsRow()
        {
            Session session = Factory.CreateSession();
            Customer customer = NewCustomer("Cy");
            session.Save(customer);
            int id = customer.ID;
            customer.Score = 9;
            // A second Save of the same object keeps its ID, and the next Select shows the new
            // Score, so the existing row was updated.
            session.Save(customer);
            Customer loaded;
            session.Select(id, out loaded);
            Assert.Equal(id, customer.ID);
            Assert.Equal(9, loaded.Score);

            List<Customer> before, after;
            session.SelectAll(out before);
            loaded.Name = "Cyril";
            session.Save(loaded);
            session.SelectAll(out after);
            // An equal count shows that saving an object got from Select also updates and adds no
            // row.
            Assert.Equal(before.Count, after.Count);
            session.Select(id, out loaded);
            Assert.Equal("Cyril", loaded.Name);
            List<Customer> renamed;
            session.SelectWhere(out renamed, new IClause<Customer>(x => x.Name, Operators.Equals, "Cyril"), null);
            Assert.Equal(id, Assert.Single(renamed).ID);
        }

        [Fact]
        public void DeleteRemovesTheRowAndAnUnknownKeySelectsNull()
        {
            Session session = Factory.CreateSession();
            Customer customer = NewCustomer("Dee");
            session.Save(customer);
            Customer loaded;
            session.Select(customer.ID, out loaded);
            session.Delete(loaded);
            session.Select(customer.ID, out loaded);
            Assert.Null(loaded);
            // No row has this key, and Select gives null for it just as it does for a deleted row.
            session.Select(-5, out loaded);
            Assert.Null(loaded);
        }

        [Fact]
        public void ASecondCreateOnTheSameDatabaseKeepsItsRowsAndKeys()
        {
            Session session = Factory.CreateSession();
            Customer kept = NewCustomer("Eve");
            session.Save(kept);

            // A second provider runs Create on a database that already has tables; the test
            // expects the earlier row to stay readable.
            Provider provider = new Provider { ConnectionString = Model.TestDatabase.ConnectionString, ClassManager = new NorviVik.Reflection.ClassManager(typeof(Customer).Assembly) };
            provider.Create();
            Assert.Equal("Eve", ((Customer)provider.SelectByID<Customer>(kept.ID)).Name);
            Customer next = NewCustomer("Fay");
            provider.Save(next);
            // The new key is greater than the old one, so the second Create did not restart the
            // key sequence.
            Assert.True(next.ID > kept.ID);
        }

        [Fact]
        public void AFailingDatabaseFailsSavesAndSelects()
        {
            // Initial Catalog names a database that doesn't exist, and the session has no cache.
            Provider provider = new Provider { ConnectionString = "Data Source=testdata;Initial Catalog=Missing;", ClassManager = new NorviVik.Reflection.ClassManager(typeof(Customer).Assembly) };
            Session session = new Session(provider, null);
            Customer stored = NewCustomer("Ida");
            // Giving one customer a key means Save sees an object with a key as well as one
            // without; every call must end in DataException.
            stored.ID = 1;
            Assert.Throws<DataException>(() => session.Save(NewCustomer("Ian")));
            Assert.Throws<DataException>(() => session.Save(stored));
            Assert.Throws<DataException>(() => session.Select(1, out Customer _));
        }

        [Fact]
        public void ASessionWithoutProviderSavesAndSelectsNothing()
        {
            // A session with no provider doesn't throw. Save gives false, SelectAll gives an empty
            // list, but Select and SelectList give null.
            Session session = new Session();
            Customer loaded;
            List<Customer> all;
            List<Post> linked;
            Assert.False(session.Save(NewCustomer("Gus")));
            session.Select(1, out loaded);
            session.SelectAll(out all);
            session.SelectList<Blog, Post>(1, out linked, "Posts");
            Assert.Null(loaded);
            Assert.Empty(all);
            Assert.Null(linked);
        }
    
        [Fact]
        public void ColumnTypesConstraintsAndParametersAreWrittenAsSQLServerWantsThem()
        {
            // The arrays pair up by position. Float and double both map to Float, and byte falls
            // to Int.
            Assert.Equal(new[] { SqlDbType.Int, SqlDbType.NVarChar, SqlDbType.Float, SqlDbType.Float, SqlDbType.Bit, SqlDbType.DateTime, SqlDbType.UniqueIdentifier, SqlDbType.BigInt, SqlDbType.Decimal, SqlDbType.Int },
                new[] { typeof(int), typeof(string), typeof(float), typeof(double), typeof(bool), typeof(DateTime), typeof(Guid), typeof(long), typeof(decimal), typeof(byte) }.Select(GlobalFunctions.GetSQLType).ToArray());

            IDataType id = GlobalFunctions.GetSQLType(new NorviVik.Attribute { Name = "ID", Type = typeof(int), AttributeType = AttributeType.ID, AutoIncrement = true }, null, null);
            IDataType name = GlobalFunctions.GetSQLType(new NorviVik.Attribute { Name = "Name", Type = typeof(string), AttributeType = AttributeType.Reference, Length = 50 }, null, null);
            IDataType body = GlobalFunctions.GetSQLType(new NorviVik.Attribute { Name = "Body", Type = typeof(string), AttributeType = AttributeType.Reference, Length = 5000 }, null, null);
            // A long with no length gives null through this overload, although the Type overload
            // above maps long to BigInt.
            Assert.Null(GlobalFunctions.GetSQLType(new NorviVik.Attribute { Name = "Big", Type = typeof(long), AttributeType = AttributeType.Reference }, null, null));

            // The key column gets PRIMARY KEY IDENTITY from AutoIncrement. A length of 50 stays as
            // Nvarchar(50), and 5000 becomes Nvarchar(max).
            Assert.Equal("ID Int PRIMARY KEY IDENTITY", id.CreateTableCommand());
            Assert.Equal("Name Nvarchar(50)", name.CreateTableCommand());
            Assert.Equal("Body Nvarchar(max)", body.CreateTableCommand());
            // With the first flag only the key gives a parameter, and with the second only Name
            // does. Only the key gives a where clause.
            Assert.Equal("", id.CreateStoredProcedureParameter(false, true));
            Assert.Equal("@ID Int", id.CreateStoredProcedureParameter(true, false));
            Assert.Equal("", name.CreateStoredProcedureParameter(true, false));
            Assert.Equal("@Name Nvarchar(50)", name.CreateStoredProcedureParameter(false, true));
            Assert.Equal("ID=@ID", id.CreateStoredProcedureWhereClause());
            Assert.Equal("", name.CreateStoredProcedureWhereClause());
        }
    }
}
