/*
 * Pairs a field defined on a type being built with TypeBuilder with that field's type.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace NorviVik.Reflection
{
    class Field
    {
        public Field()
        {
        }

        public Field(Attribute Attribute, TypeBuilder TypeBuilder, FieldAttributes Attributes)
        {
            // The field name is the attribute's Name with a leading underscore and a Derived
            // suffix; for example, Id gives _IdDerived.
            FieldBuilder = TypeBuilder.DefineField("_" + Attribute.Name + "Derived", Attribute.Type, Attributes);
            FieldType = Attribute.Type;
        }

        private Type _FieldType;
        public Type FieldType
        {
            get { return _FieldType; }
            set { _FieldType = value; }
        }

        private FieldBuilder _FieldBuilder;
        public FieldBuilder FieldBuilder
        {
            get { return _FieldBuilder; }
            set { _FieldBuilder = value; }
        }
    }
}
