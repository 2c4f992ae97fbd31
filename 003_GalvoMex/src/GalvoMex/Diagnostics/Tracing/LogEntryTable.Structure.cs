/*
 * Names the table and adds one column, made by CreateCol, for each property in _properties.
 */
using System.Reflection;

namespace GalvoMex.Diagnostics.Tracing
{
	internal partial class LogEntryTable
	{
		private static void CreateStructure(LogEntryTable dt)
		{
			dt.TableName = "LOFile";
			foreach (PropertyInfo property in _properties)
			{
				dt.Columns.Add(CreateCol(property.Name));
			}
		}
	}
}
