/*
 * Turns a trace record of string properties into text, either as a compact single-line
 * serialization or as a readable block. A static constructor caches the type's public properties,
 * and ToString(bool) walks the name/value pairs obtained for the instance.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace GalvoMex.Diagnostics.Tracing
{
    internal partial class MMFLogEntry
    {
        private static List<System.Reflection.PropertyInfo> _properties;
        
        /// <summary>
        /// Runs once, before first use of the type, so the shared property list is built a single
        /// time.
        /// </summary>
        static MMFLogEntry()
        {
            _properties = new List<System.Reflection.PropertyInfo>();
            _properties.AddRange(typeof(MMFLogEntry).GetProperties());
        }

        public string Timestamp { get; set; }
        public string Severity { get; set; }
        public string Message { get; set; }
        public string Category { get; set; }
        public string CallerType { get; set; }
        public string CallerMethod { get; set; }
        public string ProcessName { get; set; }
        public string Version { get; set; }
        public string ProcessID { get; set; }
        public string ThreadID { get; set; }
        public string MachineName { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// Single-character markers delimit entries, name from value, and property from property in
        /// the compact form.
        /// </summary>
        private const string TRACEENTRY_SEPARATOR = "ᔸ";
        private const string PROPERTY_NAME_VALUE_SEPARATOR = "ጸ";
        private const string PROPERTY_SEPARATOR = "ᐸ";

        public string ToString(bool forView)
        {
            var pairs = MMFLogEntry.GetPropertyNameValuePairs(this);
            var builder = new StringBuilder();
            // Example, forView true with Severity "Info": "Severity = Info\r\n". Every pair,
            // including the last, gets a trailing separator.
            string propertySeparator = forView ? "\r\n" : PROPERTY_SEPARATOR;
            string propertyValueSeparator = forView ? " = " : PROPERTY_NAME_VALUE_SEPARATOR;
            string traceEntrySeparator = forView ? "\r\n\r\n" : TRACEENTRY_SEPARATOR;
            foreach (var item in pairs)
            {                
                builder.Append(item.Key);
                builder.Append(propertyValueSeparator);
                builder.Append(item.Value);
                builder.Append(propertySeparator);
            }
            // The entry separator closes each entry, so concatenated entries can be split apart.
            builder.Append(traceEntrySeparator);

            return builder.ToString();
        }

        /// <summary>
        /// Defaults to the compact, non-view form.
        /// </summary>
        public override string ToString()
        {
           return ToString(false);
        }
    }
}
