/*
 * Base attribute; the scan in ReflectionHelper records which class carried each instance.
 */
using System;

namespace GalvoMex.Reflection
{
    internal class ELROVANAttribute : Attribute
    {
        public ELROVANAttribute()
        {
        }

        public Type TechnicalClassType { get; internal set; }
    }
}
