// Stand-in for the outside Utilities library's SQLHelper: one command with its parameters,
// run against the SQL Server stand-in (SQLServer/Server.cs) and read row by row.
using System;
using System.Collections.Generic;
using System.Data;

namespace Utilities.SQLHelper
{
    public class SQLHelper : IDisposable
    {
        private readonly string ConnectionString;
        private readonly Dictionary<string, object> Parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private DataTable Rows = null;
        private int Row = -1;

        public SQLHelper(string Command, string ConnectionString, CommandType CommandType)
        {
            this.Command = Command;
            this.ConnectionString = ConnectionString;
            this.CommandType = CommandType;
        }

        public string Command { get; set; }

        public CommandType CommandType { get; set; }

        /// <summary>
        /// Fails, as a connection would, when the database named in the connection string does not exist.
        /// </summary>
        public void Open()
        {
            SQLServerStandIn.Server.CheckDatabase(ConnectionString);
        }

        public void Close()
        {
            Rows = null;
            Row = -1;
        }

        public void AddParameter(string ID, object Value, SqlDbType Type)
        {
            Parameters[ID] = Value;
        }

        /// <summary>
        /// A string parameter; a longer value is cut to MaxLength, as an NVarChar parameter of that size is.
        /// </summary>
        public void AddParameter(string ID, string Value, int MaxLength)
        {
            Parameters[ID] = Value != null && MaxLength > 0 && Value.Length > MaxLength ? Value.Substring(0, MaxLength) : Value;
        }

        public void ClearParameters()
        {
            Parameters.Clear();
        }

        public object ExecuteScalar()
        {
            int affected;
            DataTable table = SQLServerStandIn.Server.Execute(ConnectionString, Command, CommandType, Parameters, out affected);
            return table != null && table.Rows.Count > 0 ? table.Rows[0][0] : null;
        }

        public int ExecuteNonQuery()
        {
            int affected;
            SQLServerStandIn.Server.Execute(ConnectionString, Command, CommandType, Parameters, out affected);
            return affected;
        }

        public void ExecuteReader()
        {
            int affected;
            Rows = SQLServerStandIn.Server.Execute(ConnectionString, Command, CommandType, Parameters, out affected);
            Row = -1;
        }

        public bool Read()
        {
            return Rows != null && ++Row < Rows.Rows.Count;
        }

        /// <summary>
        /// The current row's value of column ID, or Default where it is NULL.
        /// </summary>
        public object GetParameter(string ID, object Default)
        {
            object value = Rows.Rows[Row][ID];
            return value == DBNull.Value ? Default : value;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
