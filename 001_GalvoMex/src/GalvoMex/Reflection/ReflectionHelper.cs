/*
 * Scans every loaded assembly except mscorlib and those whose names start with Microsoft or
 * Analysis, and finds each concrete type assignable to the given type. For each such type it
 * yields every AttributeT declared directly on that type, after setting the attribute's
 * TechnicalClassType to the type. Enumeration is lazy, so nothing runs until the caller iterates.
 * A matching type without the attribute throws InvalidOperationException after earlier results
 * have already been yielded, and exceptions from GetTypes also reach the caller.
 */
namespace GalvoMex.Reflection
{
    using System;
    using System.Collections.Generic;

    static class ReflectionHelper
    {
        public static IEnumerable<AttributeT> GetELROVANAttributes<AttributeT>(Type forDescendentsOfClassType)
            where AttributeT : ELROVANAttribute
        {
            return GetELROVANAttributes<AttributeT>(forDescendentsOfClassType, false);
        }

        public static IEnumerable<AttributeT> GetELROVANAttributes<AttributeT>(Type forDescendentsOfClassType, bool includeClassType)
            where AttributeT : ELROVANAttribute
        {
            System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                string assemblyName = assembly.GetName().Name;
                // The filter matches name prefixes, so any assembly whose simple name begins with
                // these strings is skipped.
                if (assemblyName == "mscorlib" || assemblyName.StartsWith("Microsoft") || assemblyName.StartsWith("Analysis"))
                    continue;
                Type[] types = assembly.GetTypes();
                foreach (Type type in types)
                {
                    // && binds tighter than ||, so the middle term is true only when the type is
                    // the given type itself and includeClassType is false. Abstract types are
                    // always skipped, even the given type.
                    if (type.IsAbstract || (!includeClassType || type != forDescendentsOfClassType) && type == forDescendentsOfClassType || !forDescendentsOfClassType.IsAssignableFrom(type))
                        continue;

                    bool foundSomething = false;
                    object[] attributes = type.GetCustomAttributes(false);
                    if (attributes != null)
                        foreach (object attribute in attributes)
                        {
                            AttributeT targetAttribute = attribute as AttributeT;
                            if (targetAttribute == null)
                                continue;

                            targetAttribute.TechnicalClassType = type;

                            foundSomething = true;
                            yield return targetAttribute;
                        }

                    // Every concrete matching type must carry the attribute.
                    if (!foundSomething)
                        throw new InvalidOperationException("Attribute " + typeof(AttributeT) + " missing on " + type);
                }
            }
        }
    }
}
