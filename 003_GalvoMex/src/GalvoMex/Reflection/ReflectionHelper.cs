using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security;
using System.Reflection;

namespace GalvoMex.Reflection
{
    /// <summary>
    /// Scans every assembly loaded in the current app domain, so types from any loaded assembly are
    /// found without registering them.
    /// </summary>
    public static class ReflectionHelper
    {
        // From this: http://msdn.microsoft.com/en-us/library/aa730837(v=vs.80).aspx
        /// <summary>
        /// For descendents of a given Class Type, retrieves a list of ELROVANAttribute derived instances,
        /// one from each class in the class hierarchy.
        /// This method does *not* return the attributes from the class referred to by forDescendentsOfClassType itself.
        ///
        /// Note that this is a *lazily* enumerable. The entire result is constructed of 
        /// *demand only*. Therefore, if you want to actually materialise the collection, you must do this:
        /// YourReferenceList = (from attr in attrs select attr)).ToList();
        /// See the article above for details.
        /// </summary>
        /// <param name="forDescendentsOfClassType"></param>
        /// <returns>Descendents attributes, in a list. One attribute per Descendent class.</returns>
        public static IEnumerable<TAttribute> GetELROVANAttributes<TAttribute>(Type forDescendentsOfClassType)
            where TAttribute : ELROVANAttribute
        {
            return GetELROVANAttributes<TAttribute>(forDescendentsOfClassType, false);
        }

        /// <summary>
        /// For descendents of a given Class Type, retrieves a list of ELROVANAttribute derived instances,
        /// one from each class in the class hierarchy.
        /// This method has the option to return,
        /// or not return, its attribute customization, if
        /// applied to the class forDescendantsOfClassType itself.
        ///
        /// Note that this is a *lazily* enumerable. The entire result is constructed of 
        /// *demand only*. Therefore, if you want to actually materialise the collection, you must do this:
        /// YourReferenceList = (from attr in attrs select attr)).ToList();
        /// See the article above for details.
        /// </summary>
        /// <param name="forDescendentsOfClassType"></param>
        /// <returns>Descendents attributes, in a list. One attribute per unique class type.</returns>
        public static IEnumerable<TAttribute> GetELROVANAttributes<TAttribute>(Type forDescendentsOfClassType, bool includeClassType)
            where TAttribute : ELROVANAttribute
        {
            // I intentionally got rid of the "which assembly" parameter.
            // We want to support types throughout the app domain; otherwise we'll be mucking around supporting the *registration* of ELROVAN assemblies.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Lower-cased once so the skip checks below match without regard to case.
                string assemblyName = assembly.FullName.ToLower();
                if (assemblyName.StartsWith("skipped-assembly-prefix")) continue;
                if (assemblyName.Contains("skipped-assembly-part-one")) continue;
                if (assemblyName.Contains("skipped-assembly-part-two")) continue;

                // Stays empty if GetTypes throws, so a failing assembly adds nothing and the loop
                // moves on to the next assembly.
                Type[] types = Type.EmptyTypes;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    StringBuilder loaderMessages = new StringBuilder();
                    foreach (Exception loaderException in ex.LoaderExceptions)
                    {
                        loaderMessages.AppendLine(loaderException.ToString());
                    }
                    string details = loaderMessages.ToString();

                    // Each loader exception is traced under "Reflection" and then reported once,
                    // combined with the original exception text, instead of being rethrown.
                    ELROVANDiagnostics.TraceCriticalWithCategory("Reflection", details);
                    ExceptionHandler.HandleException(new Exception(string.Format("{0}\r\n{1}", ex, details), ex));
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }

                // Runs per assembly as the caller enumerates, so assemblies loaded later in the
                // enumeration are not seen; call ToList to fix the result.
                foreach (TAttribute t in ReflectionHelper.GetELROVANAttributesFromTypes<TAttribute>(forDescendentsOfClassType, includeClassType, types))
                {
                    yield return t;
                }
            }
        }

        public static IEnumerable<TAttribute> GetELROVANAttributesFromTypes<TAttribute>(Type forDescendentsOfClassType, bool includeClassType, Type[] types)
            where TAttribute : ELROVANAttribute
        {
            // http://msdn.microsoft.com/en-us/library/aa730837(v=vs.80).aspx
            if (types == null) yield break;

            foreach (Type t in types)
            {
                // Abstract types are never yielded, even the base type itself with
                // includeClassType true.
                if (t.IsAbstract) continue;
                if ((includeClassType == false) && (t == forDescendentsOfClassType)) continue;
                // With includeClassType false the base type was already skipped above, so only
                // true descendants reach the assignability check.
                if (t != forDescendentsOfClassType) // will *always* be true in includeClassType false instances
                {
                    if (!forDescendentsOfClassType.IsAssignableFrom(t)) continue;
                }

                bool gotOne = false;
                // Inherited attributes are ignored; only attributes declared on the class itself
                // are returned, and each one is stamped with that class.
                foreach (TAttribute ra in t.GetCustomAttributes(false).OfType<TAttribute>())
                {
                    gotOne = true;
                    // The same attribute instance is handed out, so TechnicalClassType is set
                    // before the caller sees it.
                    ra.TechnicalClassType = t;
                    yield return ra;
                }

                string typeName = typeof(TAttribute).Name;

                // A matching class with no such attribute is only traced, never an error.
                if (gotOne == false)
                {
                    ELROVANDiagnostics.Trace(string.Format("Did not find attribute {1} on type {0}. Was an abstract superclass.", t.Name, typeName));
                }
            }
        }
    }
}
