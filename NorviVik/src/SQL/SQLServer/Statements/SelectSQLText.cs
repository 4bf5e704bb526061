/*
 * Runs caller-supplied SQL text and returns a list of T, one per returned row, each loaded through
 * a session by the row's ID. The Helper is set up, opened, given each variable's parameters, read
 * row by row, and closed in the finally block even when a step throws.
 */
namespace NorviVik.SQL.SQLServer.Statements
{
    using System.Collections.Generic;
    using System.Linq;
    using NorviVik.Reflection;
    using NorviVik.SQL.Interfaces;
    using NorviVik.SQL.Interfaces.Statements;
    using Utilities.SQLHelper;
    using NorviVik.SQL.Interfaces.SQL;
    using System.Data;

    class SelectSQLText : IStatement
    {
        public SelectSQLText(Class Class, ClassManager Manager)
            : base(Class, Manager) {
        }

        public List<T> Select<T>(SQLHelper Helper, List<IVariable> Variables, string SQLText) {
            Session cSession = Factory.CreateSession();
            List<T> oRV = new List<T>();

            try {
                Helper.Command = SQLText;
                Helper.CommandType = CommandType.Text;
                // Parameters are cleared before the variables add theirs, so a reused Helper
                // carries none over from an earlier command.
                Helper.ClearParameters();
                Helper.Open();
                foreach (IVariable oVariable in Variables) {
                    oVariable.SetupSQL(Helper);
                }
                Helper.ExecuteReader();
                while (Helper.Read()) {
                    // Only the column named by the class's ID field is read here; the object
                    // itself comes from cSession.Select, so a query with no rows yields an empty
                    // list.
                    object oID = Helper.GetParameter(_Class.IDField.Name, null);
                    T oObject = default(T);
                    cSession.Select(oID, out oObject);
                    oRV.Add(oObject);
                }
            }
            catch {
                throw;
            }
            finally {
                Helper.Close();
            }            

            return oRV;
        }
    }
}
