/*
 * Defines a parameterless marker attribute, usable at most once per class.
 */
using System;

namespace AspectusExtensions.Attributes
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ProfileAttribute : Attribute
	{		
		/// <summary>
		/// It takes no arguments, so it is applied as plain [Profile].
		/// </summary>
		public ProfileAttribute()
		{
			
		}
	}
}
