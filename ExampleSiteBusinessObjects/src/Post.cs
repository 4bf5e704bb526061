/*
 * Post entity linking an author User to the Blog it belongs to, with a title and body text, built
 * on the generic BaseObject<Post> base.
 */
using NorviVik;
using Gestalt.Core.BaseObjects;

namespace ExampleSite.BusinessObjects
{
	public class Post:BaseObject<Post>
	{
		#region BaseObject Implementations
		#region Constructors
		public Post():base(){}
		#endregion //Constructors
		#endregion //BaseObject Implementations

		#region Properties
		public virtual User Author { get; set; }

		public virtual Blog Blog { get; set; }

		public virtual string Body { get; set; }

		public virtual string Title { get; set; }
		#endregion //Properties
	}
}
