namespace NorviVik.SQL.Interfaces.SQL
{
    using System.Data;
    using Utilities.SQLHelper;

    /// <summary>
    /// One named parameter of a stored procedure or SQL text that a caller runs through
    /// SelectStoredProcedure or SelectSQLText. Name is given without its '@'.
    /// </summary>
    public class IVariable
    {
        public IVariable(string Name, object Value, SqlDbType Type)
        {
            this.Name = Name;
            this.Value = Value;
            this.Type = Type;
        }

        public string Name { get; set; }

        public object Value { get; set; }

        public SqlDbType Type { get; set; }

        internal void SetupSQL(SQLHelper Helper)
        {
            Helper.AddParameter("@" + Name, Value, Type);
        }
    }
}
