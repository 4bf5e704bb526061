/*
 * Defines the classes the tests store and, for each, a ClassMapping subclass whose constructor
 * declares the key, the plain columns and the links to other classes. Every property is virtual,
 * so a derived type can override it; CoreTests checks that Select gives such a type. Links are
 * named by a string that both sides give. Blog and Post share Blog_Posts, Post and Tag share
 * Post_Tags, and Person gives Person_Children for both its parent and its children.
 */
using System;
using System.Collections.Generic;
using NorviVik;

namespace Tests.Model
{
    /// <summary>
    /// The database that the tests' App.config names.
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// CacheTests and CoreTests pass this string when they build a Provider of their own, so it
        /// must name the same database as the configured one.
        /// </summary>
        public const string ConnectionString = "Data Source=testdata;Initial Catalog=Tests;";
    }

    public class Customer
    {
        public virtual int ID { get; set; }
        public virtual string Name { get; set; }
        public virtual bool Active { get; set; }
        public virtual DateTime Since { get; set; }
        public virtual double Score { get; set; }
        public virtual float Rate { get; set; }
        public virtual Guid Code { get; set; }
    }

    public class CustomerMapping : ClassMapping<Customer>
    {
        public CustomerMapping()
        {
            ID(x => x.ID, true);
            // The number matches the Length that CoreTests gives a Name attribute, which becomes
            // Nvarchar(50).
            Reference(x => x.Name, 50);
            Reference(x => x.Active);
            Reference(x => x.Since);
            Reference(x => x.Score);
            Reference(x => x.Rate);
            Reference(x => x.Code);
        }
    }

    public class Product
    {
        public virtual int ID { get; set; }
        public virtual string Name { get; set; }
        public virtual double Price { get; set; }
    }

    public class ProductMapping : ClassMapping<Product>
    {
        public ProductMapping()
        {
            // The key needn't be the first column.
            Reference(x => x.Name, 50);
            ID(x => x.ID, true);
            Reference(x => x.Price);
        }
    }

    public class User
    {
        public virtual int ID { get; set; }
        public virtual string Name { get; set; }
    }

    public class UserMapping : ClassMapping<User>
    {
        public UserMapping()
        {
            ID(x => x.ID, true);
            Reference(x => x.Name, 50);
        }
    }

    public class Post
    {
        public virtual int ID { get; set; }
        public virtual string Title { get; set; }
        public virtual User Author { get; set; }
        public virtual Blog Blog { get; set; }
        public virtual List<Tag> Tags { get; set; }
        public virtual List<string> Keywords { get; set; }
    }

    public class PostMapping : ClassMapping<Post>
    {
        public PostMapping()
        {
            ID(x => x.ID, true);
            // Same number as the Body attribute in CoreTests, whose column comes out as
            // Nvarchar(max).
            Reference(x => x.Title, 5000);
            // Author is a single User linked through the User's ID, not through a named relation
            // string.
            Map(x => x.Author, "ID", true);
            ManyToOne(x => x.Blog, "Blog_Posts", false);
            ManyToMany(x => x.Tags, "Post_Tags", false);
            // A list of strings is mapped as a plain reference with a length of 30, not as a
            // relation.
            Reference(x => x.Keywords, 30);
        }
    }

    public class Blog
    {
        public virtual int ID { get; set; }
        public virtual string Name { get; set; }
        public virtual List<Post> Posts { get; set; }
    }

    public class BlogMapping : ClassMapping<Blog>
    {
        public BlogMapping()
        {
            ID(x => x.ID, true);
            Reference(x => x.Name, 50);
            ManyToOne(x => x.Posts, "Blog_Posts", false);
        }
    }

    public class Tag
    {
        public virtual int ID { get; set; }
        public virtual string Name { get; set; }
        public virtual List<Post> Posts { get; set; }
    }

    public class TagMapping : ClassMapping<Tag>
    {
        public TagMapping()
        {
            ID(x => x.ID, true);
            Reference(x => x.Name, 50);
            ManyToMany(x => x.Posts, "Post_Tags", false);
        }
    }

    public class Person
    {
        public virtual int ID { get; set; }
        public virtual string Name { get; set; }
        public virtual Person Parent { get; set; }
        public virtual List<Person> Children { get; set; }
    }

    public class PersonMapping : ClassMapping<Person>
    {
        public PersonMapping()
        {
            ID(x => x.ID, true);
            Reference(x => x.Name, 50);
            // Both ends of the parent and child link are on Person, so one class gives
            // Person_Children twice.
            ManyToOne(x => x.Parent, "Person_Children", false);
            ManyToOne(x => x.Children, "Person_Children", false);
        }
    }
}
