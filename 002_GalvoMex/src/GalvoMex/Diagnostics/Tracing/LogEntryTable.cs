/*
 * Builds a DataTable named "LOFile" whose string columns mirror the public properties of
 * MMFLogEntry. Each entry becomes a row by reading those properties through reflection.
 */
using System.Data;
using System.Reflection;

namespace GalvoMex.Diagnostics.Tracing
{
    internal class LogEntryTable : DataTable
    {
        #region Constructors
        public LogEntryTable()
            : base()
        {
            CreateStructure(this);
        }
        #endregion Constructors

        #region Privates
        /// <summary>
        /// Read once per type and shared by CreateStructure and AddRow, so each row's values line
        /// up with the columns by property name.
        /// </summary>
        private static PropertyInfo[] _properties = typeof(MMFLogEntry).GetProperties();

        #endregion Privates

        #region Methods
        private static void CreateStructure(LogEntryTable dt)
        {
            dt.TableName = "LOFile";
            foreach (PropertyInfo property in _properties)
            {
                dt.Columns.Add(CreateCol(property.Name));
            }
        }

        private static DataColumn CreateCol(string name)
        {
            var retVal = new DataColumn(name);
            retVal.DataType = typeof(string);
            return retVal;
        }

        public void AddRow(MMFLogEntry entry)
        {
            DataRow dr = NewRow();

            foreach (PropertyInfo property in _properties)
            {
                object o = property.GetValue(entry, null);

                // Null property values become empty strings and all others their ToString text,
                // matching the string type given to every column.
                if (o == null)
                {
                    dr[property.Name] = string.Empty;
                }
                else
                {
                    dr[property.Name] = o.ToString();
                }
            }

            Rows.Add(dr);
        }
        #endregion Methods
    }
}
