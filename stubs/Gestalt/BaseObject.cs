// Stand-in for the outside Gestalt library: only the BaseObject<T> base class that the
// business objects (User, Post, Blog) derive from and construct through base().
namespace Gestalt.Core.BaseObjects
{
    public abstract class BaseObject<T>
    {
        protected BaseObject()
        {
        }
    }
}
