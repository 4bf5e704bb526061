/*
 * Contract for a type that exposes its list of mapped attributes as Properties.
 */
namespace NorviVik.Interfaces
{
    public interface IAttributeMap
    {
        System.Collections.Generic.List<Attribute> Properties { get; set; }
    }
}
