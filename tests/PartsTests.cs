/*
 * Checks that the Profile attribute is found on the class marked with it and not on an unmarked
 * one. It also checks that a Post keeps the exact User and Blog objects assigned to it. The
 * assembly attribute below makes xUnit run test collections one at a time rather than in parallel.
 */
using System;
using AspectusExtensions.Attributes;
using ExampleSite.BusinessObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    [Profile]
    public class Profiled
    {
    }

    public class PartsTests
    {
        [Fact]
        public void ProfileMarkedClassCarriesTheAttribute()
        {
            Assert.IsType<ProfileAttribute>(Attribute.GetCustomAttribute(typeof(Profiled), typeof(ProfileAttribute)));
            Assert.Null(Attribute.GetCustomAttribute(typeof(PartsTests), typeof(ProfileAttribute)));
        }

        [Fact]
        public void PostHoldsItsUserAndBlogAndNoUserIsSignedIn()
        {
            User author = new User { UserName = "ada", Name = "Ada" };
            Blog blog = new Blog();
            Post post = new Post { Author = author, Blog = blog, Title = "Hello" };
            Assert.Same(author, post.Author);
            Assert.Same(blog, post.Blog);
            Assert.Null(new Post().Author);
            // With no signed-in context, the current-user lookup is expected to return null.
            Assert.Null(User.LoadCurrentUser());
        }
    }
}
