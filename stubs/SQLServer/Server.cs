// Stand-in for Microsoft SQL Server, which does not run on these machines. Data Source names
// the folder that holds the databases and Initial Catalog the database: one SQLite file per
// database, through Mono.Data.Sqlite, which does the storing and querying. It runs the T-SQL
// that NorviVik and its callers send: batches of EXEC sp_executesql, CREATE DATABASE,
// CREATE TABLE, CREATE PROCEDURE (kept in the database), calls of a procedure by name with
// named parameters, and plain SQL text with @parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SQLServerStandIn
{
    public static class Server
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>
        /// Throws when the connection string names a database that does not exist.
        /// </summary>
        public static void CheckDatabase(string ConnectionString)
        {
            string file = DatabaseFile(ConnectionString);
            if (file != null && !File.Exists(file))
                throw new DataException("Cannot open database requested by the login: " + Path.GetFileNameWithoutExtension(file));
        }

        /// <summary>
        /// Runs a batch of text or a stored procedure by name. Gives the first result set (or
        /// null) and the rows affected. As in SQL Server, a failing statement doesn't stop the
        /// rest of its batch; the first error is thrown once the batch has run.
        /// </summary>
        public static DataTable Execute(string ConnectionString, string Command, CommandType CommandType, IDictionary<string, object> Parameters, out int RowsAffected)
        {
            CheckDatabase(ConnectionString);
            Batch batch = new Batch(ConnectionString, Parameters);
            if (CommandType == CommandType.StoredProcedure)
                batch.Call(Command);
            else
                batch.Run(Command);
            RowsAffected = batch.RowsAffected;
            if (batch.Error != null)
                throw batch.Error;
            return batch.Result;
        }

        private static string Setting(string ConnectionString, string Key)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object value;
            return builder.TryGetValue(Key, out value) && !string.IsNullOrEmpty(value as string) ? (string)value : null;
        }

        private static string DatabaseFile(string ConnectionString)
        {
            string catalog = Setting(ConnectionString, "Initial Catalog");
            return catalog == null ? null : Path.Combine(Setting(ConnectionString, "Data Source") ?? ".", catalog + ".sqlite");
        }

        private class Batch
        {
            private readonly string ConnectionString;
            private readonly IDictionary<string, object> Parameters;
            public DataTable Result;
            public int RowsAffected;
            public Exception Error;
            private long? LastIdentity;

            public Batch(string ConnectionString, IDictionary<string, object> Parameters)
            {
                this.ConnectionString = ConnectionString;
                this.Parameters = Parameters;
            }

            /// <summary>
            /// Calls a stored procedure; a parameter it doesn't declare, or one it declares
            /// without a default and isn't given, fails the call.
            /// </summary>
            public void Call(string Name)
            {
                string text = null;
                Sqlite(connection =>
                {
                    SqliteCommand command = new SqliteCommand("SELECT Text FROM __Procedures WHERE Name = @Name", connection);
                    command.Parameters.AddWithValue("@Name", Unqualify(Name));
                    text = command.ExecuteScalar() as string;
                });
                if (text == null)
                    throw new DataException("Could not find stored procedure '" + Name + "'.");
                Match procedure = Regex.Match(text, @"^\s*CREATE\s+PROC(?:EDURE)?\s+[\w.\[\]]+\s*\(?(.*?)\)?\s*\bAS\b(.*)$", Options);
                Dictionary<string, bool> declared = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                foreach (Match parameter in Regex.Matches(procedure.Groups[1].Value, @"(@\w+)[^,=]*(=)?"))
                    declared[parameter.Groups[1].Value] = parameter.Groups[2].Success;
                foreach (string given in Parameters.Keys)
                    if (!declared.ContainsKey(given))
                        throw new DataException(given + " is not a parameter for procedure " + Name + ".");
                foreach (KeyValuePair<string, bool> parameter in declared)
                    if (!parameter.Value && !Parameters.ContainsKey(parameter.Key))
                        throw new DataException("Procedure or function '" + Name + "' expects parameter '" + parameter.Key + "', which was not supplied.");
                Run(procedure.Groups[2].Value);
            }

            /// <summary>
            /// Runs each statement of a batch in turn, up to RETURN.
            /// </summary>
            public void Run(string Text)
            {
                if (Regex.IsMatch(Text, @"^\s*CREATE\s+PROC", Options))
                {
                    Try(() => CreateProcedure(Text));
                    return;
                }
                foreach (string statement in Split(Text))
                {
                    Match exec = Regex.Match(statement, @"^EXEC(?:UTE)?\s+(?:dbo\.)?sp_executesql\s+(?:@statement\s*=\s*)?N?'(.*)'$", Options);
                    Match database = Regex.Match(statement, @"^CREATE\s+DATABASE\s+\[?(\w+)\]?$", Options);
                    if (Regex.IsMatch(statement, @"^RETURN\b", Options))
                        return;
                    else if (exec.Success)
                        Run(exec.Groups[1].Value.Replace("''", "'"));
                    else if (database.Success)
                        Try(() => CreateDatabase(database.Groups[1].Value));
                    else if (Regex.IsMatch(statement, @"^CREATE\s+TABLE", Options))
                        Try(() => Sqlite(connection => new SqliteCommand(CreateTable(statement), connection).ExecuteNonQuery()));
                    else
                        Try(() => Sqlite(connection => Query(connection, statement)));
                }
            }

            private void Try(Action Action)
            {
                try
                {
                    Action();
                }
                catch (Exception e)
                {
                    if (Error == null)
                        Error = e;
                }
            }

            private void Sqlite(Action<SqliteConnection> Action)
            {
                string file = DatabaseFile(ConnectionString);
                if (file == null)
                    throw new DataException("No database is in use: give Initial Catalog.");
                using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
                {
                    connection.Open();
                    Action(connection);
                }
            }

            private void CreateDatabase(string Name)
            {
                string folder = Setting(ConnectionString, "Data Source") ?? ".";
                string file = Path.Combine(folder, Name + ".sqlite");
                if (File.Exists(file))
                    throw new DataException("Database '" + Name + "' already exists. Choose a different database name.");
                Directory.CreateDirectory(folder);
                using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
                {
                    connection.Open();
                    new SqliteCommand("CREATE TABLE __Procedures(Name TEXT PRIMARY KEY COLLATE NOCASE, Text TEXT)", connection).ExecuteNonQuery();
                }
            }

            private void CreateProcedure(string Text)
            {
                Match header = Regex.Match(Text, @"^\s*CREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+)\s*\(?\s*(,)?", Options);
                string name = Unqualify(header.Groups[1].Value);
                if (header.Groups[2].Success)
                    throw new DataException("Incorrect syntax near ','.");
                Sqlite(connection =>
                {
                    SqliteCommand command = new SqliteCommand("INSERT INTO __Procedures(Name, Text) VALUES (@Name, @Text)", connection);
                    command.Parameters.AddWithValue("@Name", name);
                    command.Parameters.AddWithValue("@Text", Text);
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SqliteException)
                    {
                        throw new DataException("There is already an object named '" + name + "' in the database.");
                    }
                });
            }

            /// <summary>
            /// An IDENTITY column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT, whose keys
            /// are never reused; the other columns keep their SQL Server types, which
            /// Mono.Data.Sqlite reads back as the matching .NET types.
            /// </summary>
            private static string CreateTable(string Statement)
            {
                Match table = Regex.Match(Statement, @"^CREATE\s+TABLE\s+([\w.\[\]]+)\s*\((.*)\)$", Options);
                List<string> columns = SplitTopLevel(table.Groups[2].Value, ',');
                string identity = null;
                for (int i = 0; i < columns.Count; i++)
                {
                    // SQLite keeps the declared lengths but does not enforce them, so this stub
                    // stores a too-long string whole. SQL Server instead refuses such an insert
                    // with a truncation error.
                    columns[i] = Regex.Replace(columns[i], @"\(max\)", "", Options);
                    if (Regex.IsMatch(columns[i], @"\bIDENTITY\b", Options))
                    {
                        identity = columns[i].Split(' ')[0];
                        columns[i] = identity + " INTEGER PRIMARY KEY AUTOINCREMENT";
                    }
                }
                columns.RemoveAll(c => Regex.IsMatch(c, @"^PRIMARY\s+KEY\s*\(\s*" + Regex.Escape(identity ?? "") + @"\s*\)$", Options));
                return "CREATE TABLE " + Unqualify(table.Groups[1].Value) + "(" + string.Join(",", columns) + ")";
            }

            /// <summary>
            /// Runs one statement of SELECT, INSERT, UPDATE or DELETE; the first result set of the
            /// batch is the one the caller reads.
            /// </summary>
            private void Query(SqliteConnection Connection, string Statement)
            {
                string sql = Regex.Replace(Statement, @"\bN'", "'");
                sql = Regex.Replace(sql, @"\bdbo\.", "", Options);
                // The value is the rowid of the last INSERT this Batch ran, inner sp_executesql
                // batches included, whatever the table. In SQL Server, SCOPE_IDENTITY sees only
                // identity inserts made in the same scope, so it doesn't see an insert made inside
                // sp_executesql.
                sql = Regex.Replace(sql, @"\bscope_identity\(\)", LastIdentity == null ? "NULL" : LastIdentity.ToString(), Options);
                SqliteCommand command = new SqliteCommand(sql, Connection);
                foreach (KeyValuePair<string, object> parameter in Parameters)
                    if (Regex.IsMatch(sql, Regex.Escape(parameter.Key) + @"\b", RegexOptions.IgnoreCase))
                        command.Parameters.AddWithValue(parameter.Key, Store(parameter.Value));
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.FieldCount > 0 && Result == null)
                        Result = Load(reader);
                    else if (reader.RecordsAffected > 0)
                        RowsAffected += reader.RecordsAffected;
                }
                if (Regex.IsMatch(sql, @"^INSERT\b", Options))
                    LastIdentity = (long)new SqliteCommand("SELECT last_insert_rowid()", Connection).ExecuteScalar();
            }

            private static DataTable Load(SqliteDataReader Reader)
            {
                DataTable table = new DataTable();
                for (int i = 0; i < Reader.FieldCount; i++)
                    table.Columns.Add(Reader.GetName(i), typeof(object));
                while (Reader.Read())
                {
                    object[] values = new object[Reader.FieldCount];
                    for (int i = 0; i < Reader.FieldCount; i++)
                    {
                        values[i] = Reader.GetValue(i);
                        // Identity columns are SQLite INTEGERs; SQL Server's are int.
                        if (values[i] is long && string.Equals(Reader.GetDataTypeName(i), "INTEGER", StringComparison.OrdinalIgnoreCase))
                            values[i] = Convert.ToInt32(values[i]);
                    }
                    table.Rows.Add(values);
                }
                return table;
            }

            /// <summary>
            /// The form in which SQLite keeps a parameter's value.
            /// </summary>
            private static object Store(object Value)
            {
                if (Value == null)
                    return DBNull.Value;
                if (Value is bool)
                    return (bool)Value ? 1L : 0L;
                // The milliseconds are kept exactly here. A SQL Server datetime column rounds to
                // steps of .000, .003 or .007 seconds, so a value it reads back can differ
                // slightly from the one saved.
                if (Value is DateTime)
                    return ((DateTime)Value).ToString("yyyy-MM-dd HH:mm:ss.fff");
                if (Value is Guid)
                    return Value.ToString();
                if (Value is float)
                    return (double)(float)Value;
                return Value;
            }

            private static string Unqualify(string Name)
            {
                // Brackets and schema are dropped, so dbo.Customer and another schema's Customer
                // name one table or procedure here. SQL Server keeps them apart.
                return Name.Replace("[", "").Replace("]", "").Split('.').Last();
            }

            /// <summary>
            /// Splits a batch where a new statement starts: at a semicolon, or at a line that
            /// begins with a statement keyword, outside quotes and parentheses.
            /// </summary>
            private static IEnumerable<string> Split(string Text)
            {
                List<string> statements = new List<string>();
                foreach (string part in SplitTopLevel(Text, ';'))
                {
                    StringBuilder current = new StringBuilder();
                    foreach (string line in SplitTopLevel(part, '\n'))
                    {
                        if (Regex.IsMatch(line, @"^\s*(EXEC|EXECUTE|SELECT|INSERT|UPDATE|DELETE|CREATE|RETURN)\b", Options) && current.ToString().Trim().Length > 0)
                        {
                            statements.Add(current.ToString().Trim());
                            current.Clear();
                        }
                        current.Append(line).Append('\n');
                    }
                    if (current.ToString().Trim().Length > 0)
                        statements.Add(current.ToString().Trim());
                }
                return statements;
            }

            private static List<string> SplitTopLevel(string Text, char Separator)
            {
                List<string> parts = new List<string>();
                int depth = 0, start = 0;
                bool quoted = false;
                for (int i = 0; i < Text.Length; i++)
                {
                    char c = Text[i];
                    if (c == '\'')
                        quoted = !quoted;
                    else if (!quoted && c == '(')
                        depth++;
                    else if (!quoted && c == ')')
                        depth--;
                    else if (!quoted && depth == 0 && c == Separator)
                    {
                        parts.Add(Text.Substring(start, i - start).Trim());
                        start = i + 1;
                    }
                }
                parts.Add(Text.Substring(start).Trim());
                return parts;
            }
        }
    }
}
