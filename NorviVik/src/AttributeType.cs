/*
 * Kinds of mapping an attribute can have, from identifier to collections.
 */
namespace NorviVik
{
    public enum AttributeType
    {
        ID,
        Reference,
        Map,
        ManyToOne,
        ManyToMany
    }
}
