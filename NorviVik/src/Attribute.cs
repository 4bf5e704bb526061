/*
 * Plain property bag describing one mapped attribute: its name, CLR type, kind of attribute, the
 * property it maps to, and column options such as cascade, length and auto-increment; it holds no
 * logic and does no validation.
 */
using System;

namespace NorviVik
{
    public class Attribute
    {
        private string _Name;
        private Type _Type;
        private AttributeType _AttributeType;
        private string _MappedProperty;
        private bool _Cascade;
        private int _Length;
        private bool _AutoIncrement;

        public Attribute()
        {
        }

        public String Name { get { return _Name; } set { _Name = value; } }
        public Type Type { get { return _Type; } set { _Type = value; } }
        public NorviVik.AttributeType AttributeType { get { return _AttributeType; } set { _AttributeType = value; } }
        public string MappedProperty { get { return _MappedProperty; } set { _MappedProperty = value; } }
        public bool Cascade { get { return _Cascade; } set { _Cascade = value; } }
        public int Length { get { return _Length; } set { _Length = value; } }
        public bool AutoIncrement { get { return _AutoIncrement; } set { _AutoIncrement = value; } }
    }
}
