/*
 * Turns a log entry's twelve string properties into delimited text and parses such text back into
 * entries. The static constructor caches the type's public properties by reflection. Parse matches
 * each name/value segment against that cache, and ToString walks the same cache, so the field
 * order in the text follows reflection order. ParseList splits a buffer on the entry separator and
 * parses each piece.
 */
namespace GalvoMex.Diagnostics.Tracing
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text;

    internal class MMFLogEntry
    {
        #region Variables
        private const string TRACEENTRY_SEPARATOR = "ᔸ";
        private const string PROPERTY_NAME_VALUE_SEPARATOR = "ጸ";
        private const string PROPERTY_SEPARATOR = "ᐸ";

        /// <summary>
        /// Filled once by the static constructor and shared by Parse and serialization. Any public
        /// property added to the class therefore joins the text format.
        /// </summary>
        private static List<PropertyInfo> _properties;
        #endregion

        #region Constructor
        static MMFLogEntry()
        {
            _properties = new List<PropertyInfo>();

            _properties.AddRange(typeof(MMFLogEntry).GetProperties());
        }
        #endregion

        #region Properties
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
        #endregion

        #region Functions
        public static List<MMFLogEntry> ParseList(string entries)
        {
            List<MMFLogEntry> returnvalue = new List<MMFLogEntry>();

            // Empty segments are dropped, such as the one after the trailer that ToString(false)
            // appends, so one serialized entry plus its trailer yields one entry rather than two.
            string[] entryList = entries.Split(new string[] { TRACEENTRY_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string entry in entryList)
            {
                MMFLogEntry logEntry = Parse(entry);
                returnvalue.Add(logEntry);
            }

            return returnvalue;
        }
        public static MMFLogEntry Parse(string entrystring)
        {
            string[] properties = entrystring.Split(new string[] { PROPERTY_SEPARATOR }, StringSplitOptions.None);

            MMFLogEntry returnvalue = new MMFLogEntry();

            for (int index = 0; index < properties.Length; index++)
            {
                // A segment is used only if it splits into exactly two parts. The empty segment
                // after the final property separator, or a value containing the name/value
                // separator, is skipped and leaves that property null.
                string[] prop = properties[index].Split(new string[] { PROPERTY_NAME_VALUE_SEPARATOR }, StringSplitOptions.None);
                if (prop.Length == 2)
                {
                    // Names are matched case-sensitively, and a name with no matching property is
                    // ignored.
                    PropertyInfo pInfo = _properties.Find(match => match.Name == prop[0]);

                    if (pInfo != null)
                    {
                        pInfo.SetValue(returnvalue, prop[1], null);
                    }
                }
            }

            return returnvalue;
        }
        private static List<KeyValuePair<string, string>> GetPropertyNameValuePairs(MMFLogEntry entry)
        {
            List<KeyValuePair<string, string>> returnvalue = new List<KeyValuePair<string, string>>();

            foreach (PropertyInfo pInfo in _properties)
            {
                object value = pInfo.GetValue(entry, null);
                // Null values are written as empty strings, so after a round trip a null property
                // comes back as an empty string.
                string valuestring = ((value != null) ? value.ToString() : string.Empty);

                returnvalue.Add(new KeyValuePair<string, string>(pInfo.Name, valuestring));
            }

            return returnvalue;
        }
        public string ToString(bool forView)
        {
            // With forView, the separators come from ResourceStringProvider.awo and no trailer is
            // added. Otherwise the constants are used, so Parse and ParseList can read the result
            // back. Every property, the last included, is followed by the property separator.
            string separator = (forView) ? ResourceStringProvider.awo(148) : PROPERTY_NAME_VALUE_SEPARATOR;
            string propertySeparator = (forView) ? ResourceStringProvider.awo(150) : PROPERTY_SEPARATOR;
            string trailer = (forView) ? string.Empty : TRACEENTRY_SEPARATOR;
            StringBuilder builder = new StringBuilder();

            foreach (KeyValuePair<string, string> pair in GetPropertyNameValuePairs(this))
            {
                builder.Append(pair.Key);
                builder.Append(separator);
                builder.Append(pair.Value);
                builder.Append(propertySeparator);
            }
            builder.Append(trailer);

            return builder.ToString();
        }
        /// <summary>
        /// The parameterless override gives the view form, which Parse cannot read back.
        /// </summary>
        public override string ToString()
        {
            return this.ToString(true);
        }
        #endregion
    }
}
