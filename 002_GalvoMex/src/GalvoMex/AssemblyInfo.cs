using System;
using System.Collections.Generic;
using System.Reflection;

namespace GalvoMex
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    internal static class AssemblyInfo
    {
        private static Dictionary<string, string> attributeValueCache = new Dictionary<string, string>();

        private static string GetInfo<T>(string property) where T : Attribute
        {
            Assembly assembly = null;
            var returnValue = string.Empty;
            try
            {
                bool cached;
                lock (attributeValueCache) cached = attributeValueCache.TryGetValue(property, out returnValue);
                if (!cached)
                {
                    returnValue = string.Empty;
                    if (assembly == null)
                    {
                        assembly = Assembly.GetExecutingAssembly();
                    }
                    if (assembly != null)
                    {
                        object[] attributes = assembly.GetCustomAttributes(typeof(T), false);
                        if (attributes != null && attributes.Length > 0)
                        {
                            PropertyInfo propertyInfo = attributes[0].GetType().GetProperty(property);
                            returnValue = propertyInfo.GetValue(attributes[0], null).ToString();
                        }
                    }
                    lock (attributeValueCache)
                    {
                        if (!attributeValueCache.ContainsKey(property))
                        {
                            attributeValueCache.Add(property, returnValue);
                        }
                    }
                }
            }
            catch
            {
                returnValue = "ERROR!";
            }
            return returnValue;
        }

        public static string Title => GetInfo<AssemblyTitleAttribute>("Title");

        public static string Copyright => GetInfo<AssemblyCopyrightAttribute>("Copyright");

        public static string FileVersion => GetInfo<AssemblyFileVersionAttribute>("FileVersion");

        public static string Product => GetInfo<AssemblyProductAttribute>("Product");

        public static string Company => GetInfo<AssemblyCompanyAttribute>("Company");

        public static string Description => GetInfo<AssemblyDescriptionAttribute>("Description");

        public static string Trademark => GetInfo<AssemblyTrademarkAttribute>("Trademark");

        public static string Version
        {
            get
            {
                Assembly assembly = null;
                var returnValue = string.Empty;
                try
                {
                    bool cached;
                    lock (attributeValueCache) cached = attributeValueCache.TryGetValue("Version", out returnValue);
                    if (!cached)
                    {
                        returnValue = string.Empty;
                        if (assembly == null)
                        {
                            assembly = Assembly.GetExecutingAssembly();
                        }
                        if (assembly != null)
                        {
                            returnValue = assembly.GetName().Version.ToString();
                        }

                        lock (attributeValueCache)
                        {
                            if (!attributeValueCache.ContainsKey("Version"))
                            {
                                attributeValueCache.Add("Version", returnValue);
                            }
                        }
                    }
                }
                catch
                {
                    returnValue = "ERROR!";
                }
                return returnValue;
            }
        }
    }
}
