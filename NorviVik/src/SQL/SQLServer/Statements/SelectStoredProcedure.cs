/*
 * Executes a named stored procedure and returns a list of T, one per result row, each loaded
 * through a session by the row's ID. Setup, opening, parameter binding by each variable and
 * reading happen in that order, and the Helper is closed in the finally block even when a step
 * throws.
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

    class SelectStoredProcedure : IStatement
    {
        public SelectStoredProcedure(Class Class, ClassManager Manager)
            : base(Class, Manager) {
        }

        public List<T> Select<T>(SQLHelper Helper, List<IVariable> Variables, string StoredProcedure) {
            Session cSession = Factory.CreateSession();
            List<T> oRV = new List<T>();

            try {
                Helper.Command = StoredProcedure;
                Helper.CommandType = CommandType.StoredProcedure;
                // Clearing first means only the parameters the variables add below reach the
                // procedure, even if this Helper ran another command before.
                Helper.ClearParameters();
                Helper.Open();
                foreach (IVariable oVariable in Variables) {
                    oVariable.SetupSQL(Helper);
                }
                Helper.ExecuteReader();
                while (Helper.Read()) {
                    // The row supplies just the ID value; cSession.Select turns it into the
                    // object, and no rows leaves the list empty.
                    object oID = Helper.GetParameter(_Class.IDField.Name, null);
                    T oObject = default(T);
                    cSession.Select(oID, out oObject);
                    oRV.Add(oObject);
                }
            }
            catch { throw; }
            finally {
                Helper.Close();
            }

            return oRV;
        }
    }
}
