/*
 * Finds, by reflection over the assembly containing TypeLookupManager, every concrete class
 * deriving from TBaseType that carries TAttribute, pairing each with its attribute so callers can
 * later instantiate it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MiriTro
{
    public static class TypeLookupManager
    {
        // Useful to keep all used types of a specific mapper together
        public class TypeAttributeInfo<TBaseType, TAttribute>
            where TBaseType : class
            where TAttribute : Attribute
        {
            public Type Type { get; private set; }
            public TAttribute Attribute { get; private set; }

            public TypeAttributeInfo(Type type, TAttribute attribute)
            {
                Type = type;
                Attribute = attribute;
            }

            // We can create specific objects of type TBaseType
            public TBaseType CreateInstanceOfType()
            {
                // Needs a parameterless constructor; the as cast gives null rather than throwing
                // if the type is not a TBaseType.
                return Activator.CreateInstance(Type) as TBaseType;
            }
        }

        public static TypeAttributeInfo<TBaseType, TAttribute>[] GetTypesWithAttribute<TBaseType, TAttribute>()
            where TBaseType : class
            where TAttribute : Attribute
        {
            Assembly assembly = typeof(TypeLookupManager).GetTypeInfo().Assembly;
            List<TypeAttributeInfo<TBaseType, TAttribute>> matched = new List<TypeAttributeInfo<TBaseType, TAttribute>>();
            foreach (TypeInfo info in assembly.DefinedTypes)
            {
                // The inherit flag is false, so attributes declared only on a base class are not
                // found.
                TAttribute[] customAttributes = info.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().ToArray();
                // IsSubclassOf excludes TBaseType itself, and an interface as TBaseType matches
                // nothing.
                if (info.IsClass && !info.IsAbstract && info.IsSubclassOf(typeof(TBaseType)) && customAttributes != null && customAttributes.Length != 0)
                {
                    // A class with several TAttribute instances yields one entry per attribute, so
                    // the same Type can appear more than once.
                    foreach (TAttribute attribute in customAttributes)
                    {
                        matched.Add(new TypeAttributeInfo<TBaseType, TAttribute>(info.AsType(), attribute));
                    }
                }
            }
            return matched.ToArray();
        }
    }
}
