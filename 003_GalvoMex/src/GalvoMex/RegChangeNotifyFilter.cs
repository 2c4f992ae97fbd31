/*
 * Bit flags meant to be combined, e.g. Key | Value gives 5 and matches both changes.
 */
using System;

namespace GalvoMex
{
	[Flags]
	public enum RegChangeNotifyFilter
	{
		Key = 1,
		Attribute = 2,
		Value = 4,
		Security = 8
	}
}
