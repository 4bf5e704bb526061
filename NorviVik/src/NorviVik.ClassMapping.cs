/*
 * Builds the mapping description that a mapping class declares for a business type. Each call to
 * ID, Reference, Map, ManyToOne or ManyToMany makes one NorviVik.Attribute, sets its kind and the
 * options given, and hands it to AddAttribute. AddAttribute reads the property's name and type
 * from the lambda and appends the attribute to Properties, so Properties holds one entry per call,
 * in call order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;
using NorviVik.Interfaces;

namespace NorviVik
{
    public class ClassMapping<T> : IClassMap<T>, IAttributeMap
    {
        /// <summary>
        /// The name is the last dot-separated part of the expression text, so x =&gt;
        /// x.Address.City gives City, not a path. In the non-Convert branch a reference-type member
        /// such as x =&gt; x.Name yields "x.Name", so the name is Name and the type comes from the
        /// body itself, here string.
        /// </summary>
        private void AddAttribute(NorviVik.Attribute Property, Expression<Func<T, object>> expression)
        {
            string[] tokens = null;
            // A value-type property is boxed to object, so the body is a Convert node. For x =>
            // x.ID with an int ID, the text "Convert(x.ID)" (under Mono "Convert(x.ID, Object)")
            // is stripped to "x.ID". The type is taken from the operand (int), not from object.
            if (expression.Body.NodeType == ExpressionType.Convert)
            {
                Property.Name = expression.Body.ToString().Replace("Convert(", "").Replace(")", "").Split(',')[0];
                tokens = Property.Name.Split('.');
                Property.Name = tokens[tokens.Length - 1];
                UnaryExpression body = (UnaryExpression)expression.Body;
                Property.Type = body.Operand.Type;
            }
            else
            {
                Property.Name = expression.Body.ToString();
                tokens = Property.Name.Split('.');
                Property.Name = tokens[tokens.Length - 1];
                Property.Type = expression.Body.Type;
            }
            // Duplicates are not checked, so mapping the same property twice appends two entries.
            Properties.Add(Property);
        }

        /// <summary>
        /// The ID entry records whether the key is auto-incremented. Cascade is always false here,
        /// as it is in both Reference overloads.
        /// </summary>
        public void ID(Expression<Func<T, object>> expression, bool AutoIncrement)
        {
            NorviVik.Attribute Property = new NorviVik.Attribute();
            Property.AttributeType = AttributeType.ID;
            Property.AutoIncrement = AutoIncrement;
            Property.Cascade = false;
            AddAttribute(Property, expression);
        }

        public void Reference(Expression<Func<T, object>> expression)
        {
            NorviVik.Attribute Property = new NorviVik.Attribute();
            Property.AttributeType = AttributeType.Reference;
            Property.Cascade = false;
            AddAttribute(Property, expression);
        }
        /// <summary>
        /// Same as the overload above, plus a Length. The other overload leaves Length at whatever
        /// Attribute sets by default.
        /// </summary>
        public void Reference(Expression<Func<T, object>> expression, int Length)
        {
            NorviVik.Attribute Property = new NorviVik.Attribute();
            Property.AttributeType = AttributeType.Reference;
            Property.Length = Length;
            Property.Cascade = false;
            AddAttribute(Property, expression);
        }

        /// <summary>
        /// Map, ManyToOne and ManyToMany differ only in AttributeType. Each stores the given
        /// MappedProperty name and Cascade flag.
        /// </summary>
        public void Map(Expression<Func<T, object>> expression, string MappedProperty, bool Cascade)
        {
            NorviVik.Attribute Property = new NorviVik.Attribute();
            Property.AttributeType = AttributeType.Map;
            Property.MappedProperty = MappedProperty;
            Property.Cascade = Cascade;
            AddAttribute(Property, expression);
        }

        public void ManyToOne(Expression<Func<T, object>> expression, string MappedProperty, bool Cascade)
        {
            NorviVik.Attribute Property = new NorviVik.Attribute();
            Property.AttributeType = AttributeType.ManyToOne;
            Property.MappedProperty = MappedProperty;
            Property.Cascade = Cascade;
            AddAttribute(Property, expression);
        }
        public void ManyToMany(Expression<Func<T, object>> expression, string MappedProperty, bool Cascade)
        {
            NorviVik.Attribute Property = new NorviVik.Attribute();
            Property.AttributeType = AttributeType.ManyToMany;
            Property.MappedProperty = MappedProperty;
            Property.Cascade = Cascade;
            AddAttribute(Property, expression);
        }

        /// <summary>
        /// Starts empty and is handed out as-is through Properties. Setting it to null makes the
        /// next AddAttribute throw on Add.
        /// </summary>
        private List<Attribute> _Properties = new List<Attribute>();

        public List<NorviVik.Attribute> Properties
        {
            get
            {
                return _Properties;
            }
            set
            {
                _Properties = value;
            }
        }
    }
}
