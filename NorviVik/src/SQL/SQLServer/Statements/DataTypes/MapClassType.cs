using System.Linq;
using NorviVik.Reflection;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.SQL.SQLServer.Statements.Constraints;

namespace NorviVik.SQL.SQLServer.Statements.DataTypes
{
    /// <summary>
    /// A reference to one object of another mapped class, kept as a column named after the
    /// property that holds the referenced object's key, typed as that key.
    /// </summary>
    class MapClassType : IDataType
    {
        public MapClassType(Attribute Attribute, Class Class, ClassManager Manager)
            : base(Attribute)
        {
            MappedClass = Manager[Attribute.Type];
            MappedDataType = GlobalFunctions.GetSQLType(MappedClass.IDField, MappedClass, Manager);
            Type = MappedDataType.Type;
            DataType = MappedDataType.DataType;
            Constraints.AddRange(MappedDataType.Constraints.OfType<Size>());
        }

        public Class MappedClass { get; set; }

        public IDataType MappedDataType { get; set; }
    }
}
