/*
 * Sort directions, ascending or descending, for ordering query results.
 */
namespace NorviVik.SQL.Enums
{
    public enum Direction
    {
        Ascending,
        Descendting
    }
}
