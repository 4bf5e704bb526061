/*
 * Comparison operators that query clauses can use, including Like and Between.
 */
namespace NorviVik.SQL.Enums
{
    public enum Operators
    {
        Equals,
        LessThan,
        GreaterThan,
        LessThanOrEqual,
        GreaterThanOrEqual,
        NotEqual,
        Like,
        Between
    }
}
