/*
 * User entity holding a user name, password, email and name, built on BaseObject<User>, with a
 * static lookup for the current user.
 */
using NorviVik;
using Gestalt.Core.BaseObjects;

namespace ExampleSite.BusinessObjects
{
	public class User:BaseObject<User>
	{
		#region BaseObject Implementations
		#region Constructors
		public User():base(){}
		#endregion //Constructors
		#endregion //BaseObject Implementations

		#region Properties
		public virtual string UserName { get; set; }

		public virtual string Password { get; set; }

		public virtual string Email { get; set; }

		public virtual string Name { get; set; }
		#endregion //Properties

		#region Static Access Members
		/// <summary>
		/// Returns null in every case, so callers must handle having no current user.
		/// </summary>
		public static User LoadCurrentUser()
		{
			return null;
		}
		#endregion Static Access Members
	}
}
