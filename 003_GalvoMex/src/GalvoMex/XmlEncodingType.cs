using System.Linq;

namespace GalvoMex
{
	/// <summary>
	/// The valid set of this enumeration is derived from the
	/// valid set of encodings described at http://w3.org/
	/// </summary>
	public enum XmlEncodingType
	{
		/// <summary>
		/// UTF-8
		/// </summary>
		UTF_8 = 0,

		/// <summary>
		/// UTF-16
		/// </summary>
		UTF_16 = 1,

		/// <summary>
		/// ISO 10646-UCS-2
		/// </summary>
		ISO_10646_UCS_2 = 2,

		/// <summary>
		/// ISO 10646-UCS-4
		/// </summary>
		ISO_10646_UCS_4 = 3,

		/// <summary>
		/// ISO-8859-1
		/// </summary>
		ISO_8859_1 = 4,

		/// <summary>
		/// ISO-8859-2
		/// </summary>
		ISO_8859_2 = 5,

		/// <summary>
		/// ISO-8859-3
		/// </summary>
		ISO_8859_3 = 6,

		/// <summary>
		/// ISO-8859-4
		/// </summary>
		ISO_8859_4 = 7,

		/// <summary>
		/// ISO-8859-5
		/// </summary>
		ISO_8859_5 = 8,

		/// <summary>
		/// ISO-8859-6
		/// </summary>
		ISO_8859_6 = 9,

		/// <summary>
		/// ISO-8859-7
		/// </summary>
		ISO_8859_7 = 10,

		/// <summary>
		/// ISO-8859-8
		/// </summary>
		ISO_8859_8 = 11,

		/// <summary>
		/// ISO-8859-9
		/// </summary>
		ISO_8859_9 = 12,

		/// <summary>
		/// ISO-2022-JP
		/// </summary>
		ISO_2022_JP = 13,

		/// <summary>
		/// Shift_JIS
		/// </summary>
		Shift_JIS = 14,

		/// <summary>
		/// EUC-JP
		/// </summary>
		EUC_JP = 15
	}
}
