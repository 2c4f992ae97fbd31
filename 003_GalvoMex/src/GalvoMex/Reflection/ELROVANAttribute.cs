/*
 * Attribute base whose instances ReflectionHelper tags with the non-abstract type they were read
 * from.
 */
using System;

namespace GalvoMex.Reflection
{
    public class ELROVANAttribute : Attribute
    {
        public ELROVANAttribute()
            : base()
        {
        }

        public Type TechnicalClassType
        {
            get;
            internal set;
        }
    }
}
