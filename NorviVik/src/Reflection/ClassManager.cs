/*
 * Finds every mapping class in the given assemblies, keys it by the business type it maps, and
 * builds a Class for it in one run-only dynamic assembly and module that each ClassManager
 * creates. Loading runs in two passes. First every Class is constructed and registered. Then each
 * gets SetupClassProperties and CreateType with this manager. As a result, every mapped type is
 * already in Classes before setup of any of them begins. Callers look classes up through the
 * indexer, which gives null for a type with no mapping.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace NorviVik.Reflection
{
    class ClassManager
    {
        Dictionary<Type, NorviVik.Reflection.Class> Classes = new Dictionary<Type, NorviVik.Reflection.Class>();
        AssemblyBuilder Builder = null;
        ModuleBuilder Module = null;
        public ClassManager(Assembly Assembly)
        {
            CreateAssembly();
            LoadClasses(Assembly);
        }
        public ClassManager(List<Assembly> Assembly)
        {
            CreateAssembly();
            LoadClasses(Assembly);
        }

        private void CreateAssembly()
        {
            //Create the assembly
            AssemblyName name = new AssemblyName("NorviVik0Classes");
            AppDomain currentDomain = System.Threading.Thread.GetDomain();
            // Run access keeps the generated types in memory for this process only; they cannot be
            // saved to disk.
            Builder = currentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
            Module = Builder.DefineDynamicModule("NorviVik0ClassesM");
            //End Create the assembly
        }
        private void LoadClasses(Assembly BusinessObjectsAssembly)
        {
            Type[] AssemblyTypes = BusinessObjectsAssembly.GetTypes();
            foreach (Type type in AssemblyTypes)
            {
                Type baseType = type.BaseType;
                // Only a direct base type whose full name starts with "NorviVik.ClassMapping"
                // counts. The key is that base's generic argument, the mapped business type. A
                // second mapping for the same type makes Dictionary.Add throw.
                if (baseType != null && baseType.FullName.StartsWith("NorviVik.ClassMapping"))
                {
                    // For class CustomerMap : ClassMapping<Customer>, the key is Customer and the
                    // Class is built from CustomerMap.
                    Classes.Add(baseType.GetGenericArguments()[0], new NorviVik.Reflection.Class(type, Module, this));
                }
            }
            foreach (Type type in Classes.Keys)
            {
                // SetupClassProperties must run before CreateType for each class; both work
                // against the shared Module.
                Classes[type].SetupClassProperties(Module, this);
                Classes[type].CreateType();
            }
        }
        private void LoadClasses(List<Assembly> BusinessObjectsAssemblies)
        {
            // Keys must be unique across all assemblies, so a type mapped in two assemblies, or
            // one assembly listed twice, throws on Add.
            foreach (Assembly BusinessObjectsAssembly in BusinessObjectsAssemblies)
            {
                Type[] AssemblyTypes = BusinessObjectsAssembly.GetTypes();
                foreach (Type type in AssemblyTypes)
                {
                    Type baseType = type.BaseType;
                    if (baseType != null && baseType.FullName.StartsWith("NorviVik.ClassMapping"))
                    {
                        Classes.Add(baseType.GetGenericArguments()[0], new NorviVik.Reflection.Class(type, Module, this));
                    }
                }
            }
            foreach (Type type in Classes.Keys)
            {
                Classes[type].SetupClassProperties(Module, this);
                Classes[type].CreateType();
            }
        }

        /// <summary>
        /// Returns null rather than throwing for an unmapped type; Provider's retry with the base
        /// type depends on this null.
        /// </summary>
        public Class this[Type value]
        {
            get
            {
                if (Classes.ContainsKey(value))
                {
                    return Classes[value];
                }
                return null;
            }
        }
        /// <summary>
        /// A live view of the mapped business types. Provider.Create walks it to create one table
        /// and its stored procedures per type.
        /// </summary>
        public Dictionary<Type, Class>.KeyCollection Keys
        {
            get
            {
                return Classes.Keys;
            }
        }
    }
}
