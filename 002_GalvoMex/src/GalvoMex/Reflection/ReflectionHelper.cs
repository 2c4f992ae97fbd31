/*
 * Lazily scans loaded assemblies with three fixed names for classes assignable to a given type,
 * and yields each attribute of the requested kind declared directly on them, setting
 * TechnicalClassType to the class it came from. The one-argument overload leaves out the given
 * type itself. Because this is an iterator, nothing runs until enumeration. A matching class
 * without the attribute throws mid-enumeration, after earlier results were already yielded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GalvoMex.Reflection
{
    internal static class ReflectionHelper
    {
        public static IEnumerable<AttributeT> GetELROVANAttributes<AttributeT>(Type forDescendentsOfClassType) where AttributeT : ELROVANAttribute
        {
            return ReflectionHelper.GetELROVANAttributes<AttributeT>(forDescendentsOfClassType, false);
        }

        public static IEnumerable<AttributeT> GetELROVANAttributes<AttributeT>(Type forDescendentsOfClassType, bool includeClassType)
            where AttributeT : ELROVANAttribute
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly a in assemblies)
            {
                string asmName = a.GetName().Name;
                // Assemblies with any other name are skipped entirely, even if they hold matching
                // subclasses.
                if (asmName == "Engineering-v7.1.2.0-Core" || asmName == "Engineering-v7.1.2.0-Server" || asmName == "Engineering-v7.1.2.0-Server-PS")
                {
                    Type[] types = a.GetTypes();
                    foreach (Type t in types)
                    {
                        if (!t.IsClass) continue;
                        // && binds tighter than ||, so the given type itself passes only when
                        // includeClassType is true, and any other class must also be assignable to
                        // it.
                        if ((includeClassType && t == forDescendentsOfClassType || t != forDescendentsOfClassType) && forDescendentsOfClassType.IsAssignableFrom(t))
                        {
                            bool foundAtLeastOne = false;
                            // Passing false counts only attributes declared on t itself, so each
                            // subclass must carry its own attribute.
                            object[] attributes = t.GetCustomAttributes(false);
                            if (attributes != null)
                            {
                                foreach (object classAttribute in attributes)
                                {
                                    AttributeT attribute = classAttribute as AttributeT;
                                    if (attribute != null)
                                    {
                                        foundAtLeastOne = true;
                                        attribute.TechnicalClassType = t;
                                        yield return attribute;
                                    }
                                }
                            }
                            if (!foundAtLeastOne)
                            {
                                throw new Exception("Type '" + t.FullName + "' doesn't have attribute of type '" + typeof(AttributeT).FullName + "' but its base class has one.");
                            }
                        }
                    }
                }
            }

            yield break;
        }
    }

}
