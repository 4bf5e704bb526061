/*
 * Maps Customer and Order, then runs one order through a full cycle: it saves the order with a new
 * customer and two notes, reads it back, changes and saves it, counts customers and deletes the
 * order, printing each result.
 */
using System;
using System.Collections.Generic;
using AspectusExtensions.Attributes;
using ExampleSite.BusinessObjects;
using NorviVik;

namespace Example
{
    [Profile]
    public class Customer
    {
        /// <summary>
        /// These properties are virtual so that the emitted derived type can override the getters
        /// and setters of mapped members.
        /// </summary>
        public virtual int ID { get; set; }
        public virtual string Name { get; set; }
        public virtual bool Active { get; set; }
    }

    public class Order
    {
        public virtual int ID { get; set; }
        public virtual DateTime Placed { get; set; }
        public virtual double Total { get; set; }
        public virtual Customer Customer { get; set; }
        public virtual List<string> Notes { get; set; }
    }

    public class CustomerMapping : ClassMapping<Customer>
    {
        public CustomerMapping()
        {
            ID(x => x.ID, true);
            Reference(x => x.Name, 50);
            Reference(x => x.Active);
        }
    }

    public class OrderMapping : ClassMapping<Order>
    {
        public OrderMapping()
        {
            ID(x => x.ID, true);
            Reference(x => x.Placed);
            Reference(x => x.Total);
            // Customer is stored as a column typed like Customer's key; on an order read back, the
            // getter loads the customer on first access.
            Map(x => x.Customer, "ID", true);
            // A list of strings, stored one note per row in a table named Order_Notes.
            Reference(x => x.Notes, 100);
        }
    }

    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("Customer is marked [Profile]: " + System.Attribute.IsDefined(typeof(Customer), typeof(ProfileAttribute)));
            Console.WriteLine("Signed-in user: " + (User.LoadCurrentUser() == null ? "none" : "someone"));

            Session session = Factory.CreateSession();
            Order order = new Order { Placed = new DateTime(2026, 12, 13, 10, 30, 0), Total = 42.5, Customer = new Customer { Name = "Ada", Active = true }, Notes = new List<string> { "gift wrap", "leave at door" } };
            // ID still holds 0, its type's default, so the order counts as not yet stored under
            // SQLBuilder.Save's test.
            session.Save(order);
            Console.WriteLine("Saved order " + order.ID + " with customer " + order.Customer.ID);

            Order loaded;
            session.Select(order.ID, out loaded);
            Console.WriteLine("Selected order " + loaded.ID + ": " + loaded.Placed.ToString("yyyy-MM-dd HH:mm") + ", total " + loaded.Total + ", customer " + loaded.Customer.Name + ", notes: " + string.Join("; ", loaded.Notes));

            loaded.Total = 50;
            loaded.Customer.Name = "Ada Lovelace";
            // The order now has a key, so this save takes the update path, which starts with
            // CascadeSave.
            session.Save(loaded);
            session.Select(order.ID, out loaded);
            Console.WriteLine("Updated order " + loaded.ID + ": total " + loaded.Total + ", customer " + loaded.Customer.Name);

            List<Customer> customers;
            session.SelectAll(out customers);
            Console.WriteLine("Customers stored: " + customers.Count);

            // Delete clears the order's note rows and then its own row; these steps leave the
            // customer's row untouched.
            session.Delete(loaded);
            session.Select(order.ID, out loaded);
            Console.WriteLine("After delete, order " + order.ID + " is " + (loaded == null ? "gone" : "still there"));
        }
    }
}
