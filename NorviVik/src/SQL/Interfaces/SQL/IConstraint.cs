namespace NorviVik.SQL.Interfaces.SQL
{
    /// <summary>
    /// A column constraint; its text follows the column's type in CREATE TABLE, with its own
    /// leading spacing.
    /// </summary>
    internal abstract class IConstraint
    {
        public abstract override string ToString();
    }
}
