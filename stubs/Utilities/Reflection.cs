// Stand-in for the outside Utilities library: Reflection.MakeShallowCopy, which NorviVik's
// provider uses to keep a copy of a saved object in its cache.
using System;
using System.Reflection;

namespace Utilities
{
    public static class Reflection
    {
        /// <summary>
        /// Makes a new object of the same type whose fields hold the same values as Object's.
        /// IncludeNonPublic also copies the private fields of the type and of its base types.
        /// </summary>
        public static object MakeShallowCopy(object Object, bool IncludeNonPublic)
        {
            if (Object == null)
                return null;
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
            if (IncludeNonPublic)
                flags |= BindingFlags.NonPublic;
            object copy = Activator.CreateInstance(Object.GetType());
            for (Type type = Object.GetType(); type != null; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(flags))
                    field.SetValue(copy, field.GetValue(Object));
            return copy;
        }
    }
}
