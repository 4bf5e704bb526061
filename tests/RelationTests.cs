/*
 * Tests how a Session saves, loads and deletes related objects against the test database. It
 * covers a single referenced author, a blog with its posts, a person's self-referencing parent and
 * children, posts and tags linked both ways, and a list of plain strings. Several tests count rows
 * in the link and list tables to check that repeated saves do not add duplicates and that a delete
 * removes them. The last test builds the mapping objects directly and compares the table and
 * procedure text they generate.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorviVik;
using NorviVik.SQL.SQLServer.Statements.DataTypes;
using Tests.Model;
using Utilities.SQLHelper;
using Xunit;

namespace Tests
{
    public class RelationTests
    {
        private static int Count(string Table, string Column, int ID)
        {
            SQLHelper helper = new SQLHelper("SELECT COUNT(*) FROM " + Table + " WHERE " + Column + " = @ID", Model.TestDatabase.ConnectionString, CommandType.Text);
            helper.AddParameter("@ID", ID, SqlDbType.Int);
            return System.Convert.ToInt32(helper.ExecuteScalar());
        }

        [Fact]
        public void MapSavesANewAuthorWithItsPostAndLoadsItByKey()
        {
            Session session = Factory.CreateSession();
            Post post = new Post { Title = "First", Author = new User { Name = "Ada" } };
            session.Save(post);
            // Saving the post also saves its new, unsaved author, so the author gets a nonzero ID.
            Assert.NotEqual(0, post.Author.ID);

            Post loaded, orphan;
            session.Select(post.ID, out loaded);
            Assert.Equal("Ada", loaded.Author.Name);
            Post lonely = new Post { Title = "Nobody's" };
            session.Save(lonely);
            session.Select(lonely.ID, out orphan);
            // A post saved with no author loads back with a null Author rather than an empty User.
            Assert.Null(orphan.Author);
        }

        [Fact]
        public void ManyToOneLinksABlogAndItsPostsBothWays()
        {
            Session session = Factory.CreateSession();
            Blog blog = new Blog { Name = "News" };
            // The blog is saved first so it has an ID before the posts that reference it are
            // saved.
            session.Save(blog);
            Post first = new Post { Title = "One", Blog = blog }, second = new Post { Title = "Two", Blog = blog };
            session.Save(first);
            session.Save(second);

            Blog loadedBlog;
            Post loadedPost;
            session.Select(blog.ID, out loadedBlog);
            session.Select(second.ID, out loadedPost);
            // Loading the blog fills its Posts from the reference held by each post, in save
            // order.
            Assert.Equal(new[] { "One", "Two" }, loadedBlog.Posts.Select(x => x.Title));
            Assert.Equal("News", loadedPost.Blog.Name);

            List<Post> posts;
            // SelectList loads the collection named by the string argument on its own, keyed by
            // the owner's ID.
            session.SelectList<Blog, Post>(blog.ID, out posts, "Posts");
            Assert.Equal(new[] { first.ID, second.ID }, posts.Select(x => x.ID));
        }

        [Fact]
        public void ManyToOneToItselfGivesParentAndChildren()
        {
            Session session = Factory.CreateSession();
            Person parent = new Person { Name = "Pat" }, child = new Person { Name = "Kim" };
            // Both people are saved first to get IDs, then linked and saved again so that the
            // links are written.
            session.Save(parent);
            session.Save(child);
            parent.Children = new List<Person> { child };
            child.Parent = parent;
            session.Save(parent);
            session.Save(child);

            Person loadedParent, loadedChild;
            session.Select(parent.ID, out loadedParent);
            session.Select(child.ID, out loadedChild);
            Assert.Equal("Kim", Assert.Single(loadedParent.Children).Name);
            Assert.Equal("Pat", loadedChild.Parent.Name);
            // The parent was never given a parent, so its Parent must load as null.
            Assert.Null(loadedParent.Parent);
        }

        [Fact]
        public void ManyToManyLinksPostsAndTagsAndSavingTwiceDoesNotDoubleThem()
        {
            Session session = Factory.CreateSession();
            Tag news = new Tag { Name = "news" }, tech = new Tag { Name = "tech" };
            session.Save(news);
            session.Save(tech);
            Post post = new Post { Title = "Tagged", Tags = new List<Tag> { news, tech } };
            session.Save(post);
            // The second save of an unchanged post, like the later save after renaming, must not
            // add link rows; the count below stays at two.
            session.Save(post);

            Post loaded;
            Tag loadedTag;
            session.Select(post.ID, out loaded);
            session.Select(tech.ID, out loadedTag);
            Assert.Equal(new[] { "news", "tech" }, loaded.Tags.Select(x => x.Name));
            // The same link rows are read from the tag's side, which finds exactly one post.
            Assert.Equal("Tagged", Assert.Single(loadedTag.Posts).Title);
            loaded.Title = "Retitled";
            session.Save(loaded);
            // Post_Tags rows are counted by the post's Post_ID_ column.
            Assert.Equal(2, Count("Post_Tags", "Post_ID_", post.ID));
        }

        [Fact]
        public void ValueListsComeBackInOrderAndSavingTwiceDoesNotDoubleThem()
        {
            Session session = Factory.CreateSession();
            Post post = new Post { Title = "Words", Keywords = new List<string> { "b", "a", "c" } };
            session.Save(post);
            session.Save(post);

            Post loaded;
            session.Select(post.ID, out loaded);
            Assert.Equal(new[] { "b", "a", "c" }, loaded.Keywords);
            // Post_Keywords rows point to their post through ID_. Three keywords saved twice must
            // still give three rows, and they must load back in their original order.
            Assert.Equal(3, Count("Post_Keywords", "ID_", post.ID));
        }

        [Fact]
        public void DeletingAPostLeavesNoLinkOrValueRows()
        {
            Session session = Factory.CreateSession();
            Blog blog = new Blog { Name = "Gone" };
            Tag tag = new Tag { Name = "gone" };
            session.Save(blog);
            session.Save(tag);
            Post post = new Post { Title = "Doomed", Blog = blog, Tags = new List<Tag> { tag }, Keywords = new List<string> { "x" } };
            session.Save(post);
            Post loaded;
            session.Select(post.ID, out loaded);
            // The loaded copy is deleted; after that, selecting by the same ID gives null.
            session.Delete(loaded);
            session.Select(post.ID, out loaded);
            Assert.Null(loaded);

            // Counts, in order: the post row, the Blog_Posts link, the Post_Tags link and the
            // Post_Keywords values. All four must be zero.
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { Count("Post_", "ID", post.ID), Count("Blog_Posts", "Post_ID_", post.ID), Count("Post_Tags", "Post_ID_", post.ID), Count("Post_Keywords", "ID_", post.ID) });
        }

        [Fact]
        public void LinkAndListTablesAreNamedAfterTheirMappingAndOwner()
        {
            NorviVik.Reflection.ClassManager manager = new NorviVik.Reflection.ClassManager(typeof(Post).Assembly);
            NorviVik.Reflection.Class post = manager[typeof(Post)], person = manager[typeof(Person)];
            // Builds mapping objects directly from the reflected attributes, without a session, so
            // only the generated SQL text is tested.
            ManyToOneClassType blog = new ManyToOneClassType(post.Attributes.Find(x => x.Name == "Blog"), post, manager);
            ManyToOneClassType children = new ManyToOneClassType(person.Attributes.Find(x => x.Name == "Children"), person, manager);
            List keywords = new List(post.Attributes.Find(x => x.Name == "Keywords"), post, manager);

            Assert.Equal("CREATE TABLE Blog_Posts(BlogID_ int IDENTITY,Post_ID_ Int,Blog_ID_ Int, PRIMARY KEY(BlogID_))", blog.CreateTableCommand());
            // When a class refers to itself, the two ID columns are numbered Person0_ID_ and
            // Person1_ID_ so they stay distinct.
            Assert.Equal("CREATE TABLE Person_Children(ChildrenID_ int IDENTITY,Person0_ID_ Int,Person1_ID_ Int, PRIMARY KEY(ChildrenID_))", children.CreateTableCommand());
            Assert.Contains("CREATE PROCEDURE dbo.Person_Children_Select_Person_Child\n@Person_ID_ Int", children.CreateSelectCommand());
            // A string list gets its own table, with ID_ pointing to the owning post and the value
            // stored as Nvarchar(30).
            Assert.Equal("CREATE TABLE Post_Keywords(Post_KeywordsID_ int IDENTITY,ID_ Int,Keywords_ Nvarchar(30), PRIMARY KEY(Post_KeywordsID_))", keywords.CreateTableCommand());
            Assert.Contains("CREATE PROCEDURE dbo.Post_Keywords_Insert\n@ID_ Int,\n@Keywords_ Nvarchar(30)", keywords.CreateInsertCommand());
        }
    }
}
