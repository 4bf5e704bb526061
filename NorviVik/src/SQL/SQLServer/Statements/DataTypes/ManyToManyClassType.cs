using NorviVik.Reflection;

namespace NorviVik.SQL.SQLServer.Statements.DataTypes
{
    /// <summary>
    /// Lists on both sides over one link table; its table and procedures are those of
    /// ManyToOneClassType.
    /// </summary>
    class ManyToManyClassType : ManyToOneClassType
    {
        public ManyToManyClassType(Attribute Attribute, Class Class, ClassManager Manager)
            : base(Attribute, Class, Manager)
        {
        }
    }
}
