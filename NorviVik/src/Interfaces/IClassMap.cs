/*
 * Fluent mapping contract over T: each method takes a lambda that selects a property and records
 * it as an identifier, a reference or a related mapping.
 */
using System;
using System.Linq.Expressions;

namespace NorviVik.Interfaces
{
    public interface IClassMap<T>
    {
        void ID(Expression<Func<T, object>> expression, bool AutoIncrement);

        void Reference(Expression<Func<T, object>> expression);
        /// <summary>
        /// Same as the single-argument overload, with an added Length value.
        /// </summary>
        void Reference(Expression<Func<T, object>> expression, int Length);

        void Map(Expression<Func<T, object>> expression, string MappedProperty, bool Cascade);
        void ManyToOne(Expression<Func<T, object>> expression, string MappedProperty, bool Cascade);
        void ManyToMany(Expression<Func<T, object>> expression, string MappedProperty, bool Cascade);

    }
}
