using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using NorviVik.Interfaces;

namespace NorviVik.Reflection
{
    /// <summary>
    /// One mapped business class: the attributes its mapping class records, its ID attribute, and
    /// DerivedType, a subclass emitted into the manager's module whose mapped members (Map,
    /// ManyToOne, ManyToMany) load their objects through a session on first read.
    /// </summary>
    class Class
    {
        private TypeBuilder Builder = null;
        private List<FieldBuilder> ChangedFields = new List<FieldBuilder>();

        public Class(Type MappingType, ModuleBuilder Module, ClassManager Manager)
        {
            OriginalType = MappingType.BaseType.GetGenericArguments()[0];
            Attributes = ((IAttributeMap)Activator.CreateInstance(MappingType)).Properties;
            IDField = Attributes.Find(x => x.AttributeType == AttributeType.ID);
        }

        public Type OriginalType { get; private set; }

        public Type DerivedType { get; private set; }

        public List<Attribute> Attributes { get; private set; }

        public Attribute IDField { get; private set; }

        /// <summary>
        /// Defines DerivedType: per mapped member a public _&lt;Name&gt;IDDerived field for the key
        /// that Select fills, the Field class's _&lt;Name&gt;Derived field for the loaded value, and a
        /// flag set once the value is loaded or assigned, which ClearChanged0 clears.
        /// </summary>
        public void SetupClassProperties(ModuleBuilder Module, ClassManager Manager)
        {
            Builder = Module.DefineType(OriginalType.Name + "Derived", TypeAttributes.Public | TypeAttributes.Class, OriginalType);
            foreach (Attribute Attribute in Attributes)
            {
                if (Attribute.AttributeType == AttributeType.Map || Attribute.AttributeType == AttributeType.ManyToOne || Attribute.AttributeType == AttributeType.ManyToMany)
                {
                    FieldBuilder IDDerived = Builder.DefineField("_" + Attribute.Name + "IDDerived", typeof(object), FieldAttributes.Public);
                    FieldBuilder Derived = new Field(Attribute, Builder, FieldAttributes.Public).FieldBuilder;
                    FieldBuilder Changed = Builder.DefineField("_" + Attribute.Name + "Changed", typeof(bool), FieldAttributes.Public);
                    ChangedFields.Add(Changed);
                    OverrideProperty(Attribute, IDDerived, Derived, Changed);
                }
            }
            MethodBuilder Clear = Builder.DefineMethod("ClearChanged0", MethodAttributes.Public, typeof(void), Type.EmptyTypes);
            ILGenerator IL = Clear.GetILGenerator();
            foreach (FieldBuilder Changed in ChangedFields)
            {
                IL.Emit(OpCodes.Ldarg_0);
                IL.Emit(OpCodes.Ldc_I4_0);
                IL.Emit(OpCodes.Stfld, Changed);
            }
            IL.Emit(OpCodes.Ret);
        }

        public void CreateType()
        {
            DerivedType = Builder.CreateType();
        }

        /// <summary>
        /// The getter loads the value once, by the key in IDDerived: Session.Select for a single
        /// object, Session.SelectList for a list; a null key leaves it null. The setter stores
        /// the value and marks it as set.
        /// </summary>
        private void OverrideProperty(Attribute Attribute, FieldBuilder IDDerived, FieldBuilder Derived, FieldBuilder Changed)
        {
            PropertyInfo Property = OriginalType.GetProperty(Attribute.Name);
            MethodAttributes Attributes = MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName;

            MethodBuilder Getter = Builder.DefineMethod("get_" + Attribute.Name, Attributes, Attribute.Type, Type.EmptyTypes);
            ILGenerator IL = Getter.GetILGenerator();
            Label Done = IL.DefineLabel();
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldfld, Changed);
            IL.Emit(OpCodes.Brtrue, Done);
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldc_I4_1);
            IL.Emit(OpCodes.Stfld, Changed);
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldfld, IDDerived);
            IL.Emit(OpCodes.Brfalse, Done);
            IL.Emit(OpCodes.Call, typeof(Factory).GetMethod("CreateSession"));
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldfld, IDDerived);
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldflda, Derived);
            if (Attribute.Type.IsGenericType && Attribute.Type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IL.Emit(OpCodes.Ldstr, Attribute.Name);
                IL.Emit(OpCodes.Callvirt, typeof(Session).GetMethod("SelectList").MakeGenericMethod(OriginalType, Attribute.Type.GetGenericArguments()[0]));
            }
            else
            {
                IL.Emit(OpCodes.Callvirt, typeof(Session).GetMethod("Select").MakeGenericMethod(Attribute.Type));
            }
            IL.MarkLabel(Done);
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldfld, Derived);
            IL.Emit(OpCodes.Ret);
            Builder.DefineMethodOverride(Getter, Property.GetGetMethod());

            MethodBuilder Setter = Builder.DefineMethod("set_" + Attribute.Name, Attributes, typeof(void), new[] { Attribute.Type });
            IL = Setter.GetILGenerator();
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldarg_1);
            IL.Emit(OpCodes.Stfld, Derived);
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldc_I4_1);
            IL.Emit(OpCodes.Stfld, Changed);
            IL.Emit(OpCodes.Ret);
            Builder.DefineMethodOverride(Setter, Property.GetSetMethod());
        }
    }
}
