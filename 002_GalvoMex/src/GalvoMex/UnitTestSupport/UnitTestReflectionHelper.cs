/*
 * Reads and writes a named property or field on an object by reflection for unit tests, matching
 * the name case-insensitively across public, non-public, instance and static members and trying a
 * property before a field.
 */
using System;
using System.Reflection;

namespace GalvoMex.UnitTestSupport
{
    static class UnitTestReflectionHelper
    {
        public static T GetValue<T>(object target, string name)
        {
            if (target == null) throw new ArgumentException("Target cannot be null");

            // Private members declared on a base class of the target's runtime type are not found
            // by these lookups.
            Type type = target.GetType();
            PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Static |
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy | BindingFlags.GetField | BindingFlags.GetProperty);

            object value;
            if (property != null)
                value = property.GetValue(target, null);
            else
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy | BindingFlags.GetField | BindingFlags.GetProperty);
                // When neither a property nor a field matches, the result is default(T) rather
                // than an error; a member that is found but holds a value not of type T makes the
                // cast below throw.
                value = field != null ? field.GetValue(target) : default(T);
            }

            return (T)value;
        }

        public static void SetValue<T>(object target, string name, T value)
        {
            if (target == null) throw new ArgumentException("Target cannot be null");

            Type type = target.GetType();
            PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Static |
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy | BindingFlags.GetField | BindingFlags.GetProperty);
            if (property != null)
            {
                property.SetValue(target, value, null);
                return;
            }

            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static |
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy | BindingFlags.GetField | BindingFlags.GetProperty);
            // A name matching neither a property nor a field is ignored without error.
            if (field != null)
                field.SetValue(target, value);
        }
    }
}
