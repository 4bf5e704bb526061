using System.Collections.Generic;
using System.Data;
using NorviVik.Reflection;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.SQL.SQLServer.Statements;
using Utilities.SQLHelper;

namespace NorviVik.SQL.Interfaces.Statements
{
    /// <summary>
    /// A statement over one mapped class: Columns holds a data type per mapped attribute, null
    /// where the property type has none. ToString gives the statement's script.
    /// </summary>
    internal abstract class IStatement
    {
        protected Class _Class;
        protected ClassManager _Manager;

        public IStatement(Class Class, ClassManager Manager)
        {
            _Class = Class;
            _Manager = Manager;
            foreach (Attribute Attribute in Class.Attributes)
                Columns.Add(GlobalFunctions.GetSQLType(Attribute, Class, Manager));
        }

        public List<IDataType> Columns = new List<IDataType>();

        /// <summary>
        /// Runs the statement's script as SQL text; statements that work on an object override it.
        /// </summary>
        public virtual void Run(object Object, SQLHelper Helper)
        {
            Helper.Command = ToString();
            Helper.CommandType = CommandType.Text;
            try
            {
                Helper.Open();
                Helper.ExecuteNonQuery();
            }
            finally
            {
                Helper.Close();
            }
        }
    }
}
