/*
 * A DataTable whose constructor builds its columns through CreateStructure. The public properties
 * of MMFLogEntry are read once by reflection into a static array, and CreateCol makes string-typed
 * columns.
 */
using System.Data;
using System.Reflection;

namespace GalvoMex.Diagnostics.Tracing
{
	/// <summary>
	/// Summary description for LogEntryTable.
	/// </summary>
	internal partial class LogEntryTable : DataTable
	{
		private static PropertyInfo[] _properties = typeof(MMFLogEntry).GetProperties();

		private static DataColumn CreateCol(string name)
		{
			DataColumn column = new DataColumn(name);
			column.DataType = typeof( string );
			return column;
		}

		public LogEntryTable()
		{
			CreateStructure( this );
		}
	} // class
} // namespace
