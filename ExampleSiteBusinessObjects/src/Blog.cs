using Gestalt.Core.BaseObjects;

namespace ExampleSite.BusinessObjects
{
	/// <summary>
	/// The blog a post belongs to (Post.Blog).
	/// </summary>
	public class Blog:BaseObject<Blog>
	{
		#region BaseObject Implementations
		#region Constructors
		public Blog():base(){}
		#endregion //Constructors
		#endregion //BaseObject Implementations
	}
}
