/*
 * Tests the query side of a Session against a database seeded once with four products: select all,
 * filtered and ordered select, raw SQL text, and a stored procedure. It also checks the WHERE text
 * that each IClause operator writes into a SQLHelper command. Expected name sequences come from
 * the fixture's prices traced through each filter and ordering.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorviVik;
using NorviVik.SQL.Enums;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.SQL.SQLServer.Statements.Operators;
using Tests.Model;
using Utilities.SQLHelper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds this fixture once for QueryTests, before its first test, so the products are
    /// stored only once per test class.
    /// </summary>
    public class Products
    {
        public Products()
        {
            Session session = Factory.CreateSession();
            // Price is half the name length: Apple 2.5, Banana 3.0, Cherry 3.0, Date 2.0. Every
            // expected sequence below depends on these values.
            foreach (string name in new[] { "Apple", "Banana", "Cherry", "Date" })
                session.Save(new Product { Name = name, Price = name.Length / 2.0 });
        }
    }

    public class QueryTests : IClassFixture<Products>
    {
        private static string[] Names(List<Product> Products)
        {
            return Products.Select(x => x.Name).ToArray();
        }

        /// <summary>
        /// Runs one SelectWhere on a fresh session and returns only the names. The calls below pass
        /// null for either the clause or the ordering.
        /// </summary>
        private static string[] Where(IClause<Product> Clause, IClause<Product> OrderBy)
        {
            List<Product> products;
            Factory.CreateSession().SelectWhere(out products, Clause, OrderBy);
            return Names(products);
        }

        [Fact]
        public void SelectAllGivesEveryStoredObject()
        {
            List<Product> products;
            Factory.CreateSession().SelectAll(out products);
            // Insertion order and exactly four names are expected, so the table must hold only the
            // fixture's rows.
            Assert.Equal(new[] { "Apple", "Banana", "Cherry", "Date" }, Names(products));
        }

        [Fact]
        public void SelectWhereFiltersAndOrders()
        {
            OrderBy<Product> byName = new OrderBy<Product>(x => x.Name, Direction.Descendting, null);
            // Price > 2.5 keeps Banana and Cherry (3.0 each) but drops Apple (exactly 2.5).
            // Descending by name then gives Cherry before Banana.
            Assert.Equal(new[] { "Cherry", "Banana" }, Where(new IClause<Product>(x => x.Price, Operators.GreaterThan, 2.5), byName));
            Assert.Equal(new[] { "Banana" }, Where(new IClause<Product>(x => x.Name, Operators.Like, "%nan%"), null));
            // Between includes both ends: Date (2.0) and Apple (2.5) match, and descending name
            // order puts Date first.
            Assert.Equal(new[] { "Date", "Apple" }, Where(new IClause<Product>(x => x.Price, Operators.Between, new[] { 2.0, 2.5 }), byName));
            Assert.Equal(new[] { "Date", "Cherry", "Banana", "Apple" }, Where(null, byName));
            Assert.Empty(Where(new IClause<Product>(x => x.Name, Operators.Equals, "Fig"), null));
            // OrderBy chains through its third argument: price ascending gives Date 2.0, then
            // Apple 2.5. The tie at 3.0 is broken by name descending, giving Cherry, then Banana.
            Assert.Equal(new[] { "Date", "Apple", "Cherry", "Banana" },
                Where(null, new OrderBy<Product>(x => x.Price, Direction.Ascending, new OrderBy<Product>(x => x.Name, Direction.Descendting, null))));
        }

        [Fact]
        public void SelectSQLTextGivesTheRowsObjects()
        {
            List<Product> products;
            // The text selects IDs, and each returned ID comes back as a full object. Selecting
            // Name instead of ID must throw ArgumentException.
            Factory.CreateSession().SelectSQLText(out products, "SELECT ID FROM Product_ WHERE Name = @Name", new List<IVariable> { new IVariable("Name", "Cherry", SqlDbType.NVarChar) });
            Assert.Equal(new[] { "Cherry" }, Names(products));
            Assert.Throws<System.ArgumentException>(() => Factory.CreateSession().SelectSQLText(out products, "SELECT Name FROM Product_", new List<IVariable>()));
        }

        [Fact]
        public void SelectStoredProcedureRunsACallersProcedure()
        {
            // Creates the procedure directly on the test database, so SelectStoredProcedure runs a
            // procedure the caller defined. Price < 3.0 leaves Apple and Date.
            SQLHelper helper = new SQLHelper("CREATE PROCEDURE dbo.CheapProducts\n@Below Float\nAS\nSELECT ID FROM Product_ WHERE Price < @Below ORDER BY Name", Model.TestDatabase.ConnectionString, CommandType.Text);
            helper.ExecuteNonQuery();
            List<Product> products;
            Factory.CreateSession().SelectStoredProcedure(out products, "CheapProducts", new List<IVariable> { new IVariable("Below", 3.0, SqlDbType.Float) });
            Assert.Equal(new[] { "Apple", "Date" }, Names(products));
            // A procedure name that does not exist must surface as a DataException.
            Assert.Throws<DataException>(() => Factory.CreateSession().SelectStoredProcedure(out products, "MissingProducts", new List<IVariable>()));
        }

        [Fact]
        public void EachOperatorRendersItsConditionAndBindsItsValue()
        {
            string[] expected = { "=", "<", ">", "<=", ">=", "<>", "LIKE" };
            // The cast relies on the Operators values 0 through 6 matching this array's order.
            // Each clause appends a WHERE condition to the helper's command and binds @Price.
            for (int i = 0; i < expected.Length; i++)
            {
                SQLHelper helper = new SQLHelper("SELECT ID FROM Product_", "", CommandType.Text);
                new IClause<Product>(x => x.Price, (Operators)i, 1.0).SetupSQL(helper, null);
                Assert.Equal("SELECT ID FROM Product_ WHERE Price " + expected[i] + " @Price", helper.Command);
            }
            SQLHelper between = new SQLHelper("SELECT ID FROM Product_", "", CommandType.Text);
            // Between takes a two-element array and binds it as numbered parameters @Name0 and
            // @Name1.
            new IClause<Product>(x => x.Name, Operators.Between, new[] { "A", "C" }).SetupSQL(between, null);
            Assert.Equal("SELECT ID FROM Product_ WHERE Name BETWEEN @Name0 AND @Name1", between.Command);
        }
    }
}
