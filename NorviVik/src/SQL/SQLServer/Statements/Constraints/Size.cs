using System;

namespace NorviVik.SQL.SQLServer.Statements.Constraints
{
    /// <summary>
    /// Class that governs the size of a field
    /// </summary>
    internal class Size : Interfaces.SQL.IConstraint
    {
        #region Private Fields
        private Int32 _Length;
        #endregion

        #region Public Properties
        /// <summary>
        /// the length to set the size to
        /// </summary>
        public Int32 Length
        {
            get { return _Length; }
            set { _Length = value; }
        }


        #endregion

        #region Construction
        public Size(Int32 Length)
        {
            this.Length = Length;
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            // A length of 5000 is written as "(max)". Any other value appears as is, so 50 gives
            // "(50)".
            if (Length == 5000) return "(max)"; else return "(" + Length.ToString() + ")"; 
        }
        #endregion
    }
}
