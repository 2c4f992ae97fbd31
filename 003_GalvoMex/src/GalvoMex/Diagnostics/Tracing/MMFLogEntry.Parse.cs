/*
 * Turns stored text back into MMFLogEntry objects by reflection. ParseList splits the text on
 * TRACEENTRY_SEPARATOR and hands each piece to Parse, which splits it into name-value pairs and
 * sets the matching property from _properties to the value text. GetPropertyNameValuePairs reads
 * each property in _properties into a pair of its name and its value as text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GalvoMex.Diagnostics.Tracing
{
    internal partial class MMFLogEntry
    {
        /// <summary>
        /// Splits stored text (entries written by ToString(false)) back into entries; empty segments are dropped.
        /// </summary>
        public static List<MMFLogEntry> ParseList(string entries)
        {
            List<MMFLogEntry> returnvalue = new List<MMFLogEntry>();

            foreach (string entry in entries.Split(new string[] { TRACEENTRY_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
            {
                returnvalue.Add(Parse(entry));
            }

            return returnvalue;
        }

        /// <summary>
        /// Names that match no property, and pairs that do not split in two, are ignored.
        /// </summary>
        public static MMFLogEntry Parse(string entrystring)
        {
            MMFLogEntry returnvalue = new MMFLogEntry();

            // Splitting with StringSplitOptions.None keeps empty pieces, but they fail the
            // two-part check below and are ignored.
            foreach (string property in entrystring.Split(new string[] { PROPERTY_SEPARATOR }, StringSplitOptions.None))
            {
                string[] prop = property.Split(new string[] { PROPERTY_NAME_VALUE_SEPARATOR }, StringSplitOptions.None);
                // A value that contains the name-value separator splits into more than two parts
                // and is skipped, as is a piece with no separator.
                if (prop.Length == 2)
                {
                    PropertyInfo pInfo = _properties.Find(match => match.Name == prop[0]);
                    if (pInfo != null)
                    {
                        // The text is set without conversion, so each property found must accept a
                        // string.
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
                // A null value becomes an empty string, so there is one pair per property, in the
                // order of _properties.
                returnvalue.Add(new KeyValuePair<string, string>(pInfo.Name, (value != null) ? value.ToString() : string.Empty));
            }

            return returnvalue;
        }
    }
}
