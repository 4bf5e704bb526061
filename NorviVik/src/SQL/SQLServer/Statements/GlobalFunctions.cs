/*
 * Translates .NET property types into SQL Server column types. One GetSQLType overload maps a Type
 * to a SqlDbType by comparing its full name case-insensitively. The other turns a mapped Attribute
 * into an IDataType object, first by its relation kind and then by its CLR type, and passes the
 * owning Class and ClassManager to the kinds that need them.
 */
using NorviVik.Reflection;
using NorviVik.SQL.Interfaces.SQL;
using NorviVik.SQL.SQLServer.Statements.DataTypes;
using System;
using System.Data;

namespace NorviVik.SQL.SQLServer.Statements
{
    internal static class GlobalFunctions
    {
        /// <summary>
        /// Matches Type.FullName in a fixed order; System.Single and System.Double both become
        /// Float, so a double property gives SqlDbType.Float.
        /// </summary>
        public static SqlDbType GetSQLType(Type Type)
        {
            if (Type.FullName.Equals("System.Int32", StringComparison.CurrentCultureIgnoreCase))
                return SqlDbType.Int;
            else if (Type.FullName.Equals("System.String", StringComparison.CurrentCultureIgnoreCase))
                return SqlDbType.NVarChar;
            else if (Type.FullName.Equals("System.Single", StringComparison.CurrentCultureIgnoreCase))
                return SqlDbType.Float;
            else if (Type.FullName.Equals("System.Double", StringComparison.CurrentCultureIgnoreCase))
                return SqlDbType.Float;
            else if (Type.FullName.Equals("System.Boolean", StringComparison.CurrentCultureIgnoreCase))
                return SqlDbType.Bit;
            else if (Type.FullName.StartsWith("System.DateTime", StringComparison.CurrentCultureIgnoreCase))
                return SqlDbType.DateTime;
            else if (Type.FullName.StartsWith("System.Guid", StringComparison.CurrentCultureIgnoreCase))
                return SqlDbType.UniqueIdentifier;
            else if (Type.FullName.Equals("System.Int64", StringComparison.CurrentCultureIgnoreCase))
                return SqlDbType.BigInt;
            else if (Type.FullName.Equals("System.Decimal", StringComparison.CurrentCultureIgnoreCase))
                return SqlDbType.Decimal;

            // Unrecognised types come back as Int rather than failing.
            return SqlDbType.Int;
        }

        public static IDataType GetSQLType(NorviVik.Attribute Attribute, Class Class, ClassManager Manager)
        {
            // Relation kinds are tested before the CLR type, so a Map, ManyToMany or ManyToOne
            // attribute gets its relation data type whatever its property type is.
            if (Attribute.AttributeType == AttributeType.Map)
                return new MapClassType(Attribute, Class, Manager);
            if (Attribute.AttributeType == AttributeType.ManyToMany)
                return new ManyToManyClassType(Attribute, Class, Manager);
            if (Attribute.AttributeType == AttributeType.ManyToOne)
                return new ManyToOneClassType(Attribute, Class, Manager);
           
            if (Attribute.Type.FullName.Equals("System.Int32", StringComparison.CurrentCultureIgnoreCase))
                return new NorviVik.SQL.SQLServer.Statements.DataTypes.Int(Attribute);
            else if (Attribute.Type.FullName.Equals("System.String", StringComparison.CurrentCultureIgnoreCase))
                return new NVarChar(Attribute);
            else if (Attribute.Type.FullName.Equals("System.Single", StringComparison.CurrentCultureIgnoreCase))
                return new Float(Attribute);
            else if (Attribute.Type.FullName.Equals("System.Double", StringComparison.CurrentCultureIgnoreCase))
                return new Float(Attribute);
            else if (Attribute.Type.FullName.Equals("System.Boolean", StringComparison.CurrentCultureIgnoreCase))
                return new Bit(Attribute);
            else if (Attribute.Type.FullName.StartsWith("System.DateTime", StringComparison.CurrentCultureIgnoreCase))
                return new NorviVik.SQL.SQLServer.Statements.DataTypes.DateTime(Attribute);
            else if (Attribute.Type.FullName.StartsWith("System.Guid", StringComparison.CurrentCultureIgnoreCase))
                return new UniqueIdentifier(Attribute);
            else if (Attribute.Type.FullName.StartsWith("System.Collections.Generic.List", StringComparison.CurrentCultureIgnoreCase))
                return new List (Attribute, Class, Manager);

            // Types with no case here, System.Int64 and System.Decimal among them, give null
            // rather than the Int fallback of the Type overload.
            return null;
        }
    }
}
