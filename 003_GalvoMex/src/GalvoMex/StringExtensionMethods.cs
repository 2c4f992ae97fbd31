/*
 * Adds extension methods on string, bool and SecureString for culture-aware comparison, pattern
 * replacement, truncation, parsing into bool, Guid, Version, DateTime, int, long and enums,
 * conversion to and from SecureString, and hashing. Most parse methods take a default and return
 * it when the input is empty or does not parse, so callers seldom see an exception. Several
 * methods pass caught exceptions to ExceptionHandler.HandleException instead. The five comparison
 * methods share one private helper, CompareString. Each replace family funnels into one private
 * loop that walks matches left to right and appends slices to a StringBuilder.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using GalvoMex.ExtensionMethods;

namespace GalvoMex
{
	public static partial class StringExtensionMethods
	{
		/// <summary>
		/// Every ToVersion(string) call that fails to parse returns this same shared 0.0 instance.
		/// </summary>
		static readonly Version _DefaultVersion = new Version();
		/// <summary>
		/// ReplaceInternal uses this CompareInfo whenever ordinal matching is requested.
		/// </summary>
		internal static readonly System.Globalization.CompareInfo _InvariantCompareInfo = System.Globalization.CultureInfo.InvariantCulture.CompareInfo;

		#region String Comparison Methods

		/// <summary>
		/// Each comparison method turns the sign of CompareString into a bool; for example
		/// "b".GreaterThan("a") is true because CompareTo returns a positive number.
		/// </summary>
		public static bool GreaterThan(this string original, string compareValue, bool ignoreCase = false)
		{
			return CompareString(original, compareValue, ignoreCase) > 0;
		}

		public static bool LessThan(this string original, string compareValue, bool ignoreCase = false)
		{
			return CompareString(original, compareValue, ignoreCase) < 0;
		}

		public static bool EqualTo(this string original, string compareValue, bool ignoreCase = false)
		{
			return CompareString(original, compareValue, ignoreCase) == 0;
		}

		public static bool GreaterThanOrEqualTo(this string original, string compareValue, bool ignoreCase = false)
		{
			return CompareString(original, compareValue, ignoreCase) >= 0;
		}

		public static bool LessThanOrEqualTo(this string original, string compareValue, bool ignoreCase = false)
		{
			return CompareString(original, compareValue, ignoreCase) <= 0;
		}

		/// <summary>
		/// With ignoreCase, both sides are lower-cased by invariant rules and then compared by
		/// String.CompareTo, which orders by the current culture. A null original throws. Without
		/// ignoreCase, a null compareValue sorts below any string, because CompareTo(null) is
		/// positive.
		/// </summary>
		private static int CompareString(string original, string compareValue, bool ignoreCase)
		{
			if (ignoreCase == true)
			{
				return original.ToLowerInvariant().CompareTo(compareValue.ToLowerInvariant());
			}
			else
			{
				return original.CompareTo(compareValue);
			}
		}

		#endregion

		#region Replace Methods

		public static string Replace(
			this string original,
			string pattern,
			string replacement,
			bool ignoreCase)
		{
			// True maps to OrdinalIgnoreCase and false to CurrentCulture, so the flag changes
			// culture sensitivity as well as case; -1 asks for default buffer sizing.
			return Original_Replace(original, pattern, replacement, (ignoreCase == true) ? StringComparison.OrdinalIgnoreCase : StringComparison.CurrentCulture, -1);
		}

		public static string Replace(
			this string original,
			string pattern,
			string replacement,
			StringComparison comparisonType)
		{
			return Original_Replace(original, pattern, replacement, comparisonType, -1);
		}

		/// <summary>
		/// Searching resumes just past each match, so inserted text is never rescanned and
		/// overlapping matches are not both replaced. For example, "aaa" with pattern "aa" and
		/// replacement "b" matches at 0, appends "b", resumes at 2, finds nothing and appends "a",
		/// giving "ba".
		/// </summary>
		private static string Original_Replace(
			this string original,
			string pattern,
			string replacement,
			StringComparison comparisonType,
			int stringBuilderInitialSize)
		{
			if (original == null)
			{
				return null;
			}

			// This guard is needed: an empty pattern matches at the resume index itself, which
			// would never advance and would loop forever.
			if (String.IsNullOrEmpty(pattern))
			{
				return original;
			}

			int patternLength    = pattern.Length;
			int originalLength   = original.Length;
			int patternLocation  = -1;
			int newPatternStart  = 0;
			StringBuilder result = null;

			patternLocation = original.IndexOf(pattern, comparisonType);

			// A negative size means the original length capped at 4096, so a 10,000-character
			// input starts at 4096 and grows as needed.
			result = new StringBuilder((stringBuilderInitialSize < 0) ? Math.Min(4096, original.Length) : stringBuilderInitialSize);

			while (patternLocation >= 0)
			{
				result.Append(original, newPatternStart, patternLocation - newPatternStart);
				newPatternStart = patternLocation + patternLength;
				result.Append(replacement);
				patternLocation = original.IndexOf(pattern, newPatternStart, comparisonType);
			}

			// This appends the tail after the last match, or the whole string when nothing
			// matched.
			result.Append(original, newPatternStart, original.Length - newPatternStart);

			return result.ToString();
		}

		#endregion

		#region Shorten Method

		/// <summary>
		/// "abcdef".Shorten(3) gives "abc", and shorter strings come back unchanged. A null
		/// original or a negative length throws inside the try; the exception goes to
		/// HandleException and the original value is returned.
		/// </summary>
		public static string Shorten(this string original, int length)
		{
			var result = original;

			try
			{
				if (original.Length > length)
				{
					result = original.Substring(0, length);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return result;
		}

		#endregion

		#region To Methods


		public static bool ToBool(this string original,
									bool   defaultValue)
		{
			ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation;

			// The representation that was found is discarded.
			return original.ToBool(defaultValue, out booleanStringRepresentation);
		}

		/// <summary>
		/// Input is trimmed and lower-cased, so " TRUE " gives true with TrueFalse. Unmatched text
		/// returns defaultValue. A null input throws in Trim, goes to HandleException and also
		/// returns the default.
		/// </summary>
		public static bool ToBool(this string                                 original,
									bool                                      defaultValue,
									out ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
		{
			var tempValue = defaultValue;
			// YesNo is also what callers get when nothing matched, so this value alone cannot tell
			// a "yes" or "no" match from a miss.
			booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;

			try
			{
				switch (original.Trim().ToLower())
				{
					case "yes":
						tempValue = true;
						booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;
						break;
					case "no":
						tempValue = false;
						booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YesNo;
						break;
					case "1":
						tempValue = true;
						booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.OneZero;
						break;
					case "0":
						tempValue = false;
						booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.OneZero;
						break;
					case "true":
						tempValue = true;
						booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.TrueFalse;
						break;
					case "false":
						tempValue = false;
						booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.TrueFalse;
						break;
					case "y":
						tempValue = true;
						booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YN;
						break;
					case "n":
						tempValue = false;
						booleanStringRepresentation = ExtensionMethods.BooleanStringRepresentation.YN;
						break;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return tempValue;
		}

		public static string ToBoolString(this bool original)
		{
			return original.ToBoolString(ExtensionMethods.BooleanStringRepresentation.YesNo);
		}

		/// <summary>
		/// These capitalised forms read back through ToBool because it lower-cases its input; any
		/// enum value outside the four cases returns String.Empty.
		/// </summary>
		public static string ToBoolString(this bool original,
											ExtensionMethods.BooleanStringRepresentation booleanStringRepresentation)
		{
			var tempValue = String.Empty;

			switch (booleanStringRepresentation)
			{
				case ExtensionMethods.BooleanStringRepresentation.YesNo:
					tempValue = ((original) ? "Yes" : "No");
					break;
				case ExtensionMethods.BooleanStringRepresentation.OneZero:
					tempValue = ((original) ? "1" : "0");
					break;
				case ExtensionMethods.BooleanStringRepresentation.TrueFalse:
					tempValue = ((original) ? "True" : "False");
					break;
				case ExtensionMethods.BooleanStringRepresentation.YN:
					tempValue = ((original) ? "Y" : "N");
					break;
			}

			return tempValue;
		}

		public static Guid ToGuid(this string original)
		{
			return original.ToGuid(Guid.Empty);
		}

		/// <summary>
		/// Both blank input and text that Guid.TryParse rejects fall back to defaultValue.
		/// </summary>
		public static Guid ToGuid(
			this string original, Guid defaultValue)
		{
			var tempValue = defaultValue;

			if (!String.IsNullOrWhiteSpace(original))
			{
				Guid parsedValue;

				if (Guid.TryParse(original, out parsedValue))
				{
					tempValue = parsedValue;
				}
			}

			return tempValue;
		}

		public static Version ToVersion(this string original)
		{
			return original.ToVersion(_DefaultVersion);
		}

		/// <summary>
		/// Version.TryParse needs two to four numeric parts, so "1" returns defaultValue while
		/// "1.2" parses.
		/// </summary>
		public static Version ToVersion(this string original, Version defaultValue)
		{
			Version tempValue;

			if (!Version.TryParse(original, out tempValue))
			{
				tempValue = defaultValue;
			}

			return tempValue;
		}

		public static DateTime ToDate(this string original)
		{
			return ToDate(original, DateTime.MinValue);
		}

		public static DateTime ToDate(this string original, string format)
		{
			return ToDate(original, format, DateTime.MinValue);
		}

		public static DateTime ToDate(this string original, DateTime defaultValue)
		{
			if (String.IsNullOrWhiteSpace(original))
			{
				return defaultValue;
			}

			var format = String.Empty;

			// The format is chosen by length alone, and any length other than 8, 14, 17, 19 or 21
			// returns the default.
			switch (original.Length)
			{
				case 8:
					format = "yyyyMMdd";
					break;
				case 14:
					format = "yyyyMMddHHmmss";
					break;
				case 17:
					format = "yyyyMMddHHmmssfff";
					break;
				case 19:
					// The sortable form that DateTime.ToSortableString writes.
					format = "yyyy/MM/dd HH:mm:ss";
					break;
				case 21:
					format = "yyyy-MM-ddTHH:mm:ss.FFFFFFFK";
					break;
				default:
					return defaultValue;
			}

			// For example, a 14-character string is read as a four-digit year through to seconds
			// with no separators.
			return ToDate(original, format, defaultValue);
		}

		/// <summary>
		/// The default comes back on null or unmatched input. The catch swallows any
		/// failure without reporting it.
		/// </summary>
		public static DateTime ToDate(this string original, string format, DateTime defaultValue)
		{
			var tempValue = defaultValue;

			try
			{
				// A failed TryParseExact overwrites tempValue with DateTime.MinValue, so the
				// default has to be put back. DateTimeStyles.None also means that surrounding
				// whitespace makes the parse fail.
				if (DateTime.TryParseExact(original, format, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out tempValue) == false)
				{
					tempValue = defaultValue;
				}
			}
			catch
			{
			}

			return tempValue;
		}

		public static DateTime ToDateFromFileTime(this string fileTimeDate)
		{
			// A 17-character value is taken as a timestamp of the form "yyyyMMddHHmmssfff", not as
			// hex.
			if (fileTimeDate.Length == 17)
			{
				return DateTime.ParseExact(fileTimeDate, "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
			}

			// Otherwise the first 32 characters are read as two 16-digit hex numbers. The left one
			// is shifted into the high 32 bits and ORed with the right one to form a UTC file
			// time. For example, "0000000000000001" followed by sixteen zeros gives 4294967296
			// intervals. Input shorter than 32 characters or containing non-hex text throws, since
			// nothing is caught here.
			long left = long.Parse(fileTimeDate.Substring(0, 16), NumberStyles.AllowHexSpecifier);
			long right = long.Parse(fileTimeDate.Substring(16, 16), NumberStyles.AllowHexSpecifier);

			return DateTime.FromFileTimeUtc((left << 32) | right);
		}

		public static int ToInt(this string original)
		{
			return original.ToInt(0);
		}

		/// <summary>
		/// Int32.TryParse allows surrounding whitespace and a sign, but returns false for decimals
		/// such as "12.5", for overflow such as "3000000000", and for null, so those give
		/// defaultValue.
		/// </summary>
		public static int ToInt(this string original, int defaultValue)
		{
			var tempValue = defaultValue;

			try
			{
				int parsedValue;

				if (Int32.TryParse(original, out parsedValue))
				{
					tempValue = parsedValue;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return tempValue;
		}

		public static long ToLong(this string original)
		{
			return original.ToLong(0);
		}

		/// <summary>
		/// Parses the same way as ToInt, with the Int64 range deciding overflow.
		/// </summary>
		public static long ToLong(this string original, long defaultValue)
		{
			var tempValue = defaultValue;

			try
			{
				long parsedValue;

				if (Int64.TryParse(original, out parsedValue))
				{
					tempValue = parsedValue;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return tempValue;
		}

		public static T ToEnum<T>(this string original,
									bool ignoreCase,
									T    defaultValue) where T : struct
		{
			// The struct constraint still admits non-enum value types at compile time, so this
			// runtime check rejects them.
			if (!typeof(T).IsEnum)
			{
				throw new NotSupportedException("enums only");
			}

			T parsedEnum;

			// Enum.TryParse also accepts numeric text, even values no member defines, so "42"
			// yields (T)42 rather than the default.
			if (Enum.TryParse<T>(original, ignoreCase, out parsedEnum))
			{
				return parsedEnum;
			}
			else
			{
				return defaultValue;
			}
		}

		#endregion

		#region Encryption Methods

		public static string Encrypt(this string original, string password)
		{
			// Both methods only forward to Encrypt_Private and Decrypt_Private with the same
			// arguments.
			return Encrypt_Private(original, password);
		}

		public static string Decrypt(this string original, string password)
		{
			return Decrypt_Private(original, password);
		}

		#endregion

		#region Replace Methods

		/// <summary>
		/// Null and empty-find input get the same guards as Original_Replace. Unlike the parse
		/// methods, a failure here goes to HandleException and is then rethrown.
		/// </summary>
		public static string ReplaceCaseInsensitive(this string expression, string find, string replacement)
		{
			if (expression == null)
			{
				return null;
			}

			if (String.IsNullOrEmpty(find))
			{
				return expression;
			}

			try
			{
				return ReplaceInternal(expression, find, replacement, StringLike.CompareMethod.Text);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);

				throw;
			}
		}

		private static string ReplaceInternal(string expression,
											   string find,
											   string replacement,
											   StringLike.CompareMethod compare)
		{
			// Text maps to IgnoreCase and every other value to Ordinal. The Ordinal flag then
			// picks the invariant CompareInfo, so case-insensitive matching follows the current
			// thread's culture.
			var compareOptions = (compare == StringLike.CompareMethod.Text) ? CompareOptions.IgnoreCase :
																				CompareOptions.Ordinal;

			var compareInfo = (compareOptions & CompareOptions.Ordinal) != 0 ?
									_InvariantCompareInfo :
									System.Threading.Thread.CurrentThread.CurrentCulture.CompareInfo;

			int expressionLength = expression.Length;
			int findLength = find.Length;
		
			int startPosn = 0;
			int matchPosn;
			var stringBuilder = new StringBuilder(expressionLength);

			// For example, "abAB" with find "ab" and replacement "x" matches at 0 and then at 2,
			// and startPosn reaches 4. The loop breaks because no text remains, and Substring(4)
			// appends "", giving "xx".
			while ((matchPosn = compareInfo.IndexOf(expression, find, startPosn, compareOptions)) >= 0)
			{
				stringBuilder.Append(expression.Substring(startPosn, matchPosn - startPosn));
				startPosn = matchPosn + findLength;
				stringBuilder.Append(replacement);
				if (startPosn >= expressionLength)
				{
					break;
				}
			}

			stringBuilder.Append(expression.Substring(startPosn));

			return stringBuilder.ToString();
		}

		#endregion

		#region ELROVANLicenseCode Methodd

		public static Guid ELROVANLicenseCodeToGuid(this string license)
		{
			// Dashes and spaces are stripped, then the first 32 characters are regrouped as
			// 8-4-4-4-12 for the GUID parser. Any extra characters are dropped, fewer than 32
			// throw from Substring, and non-hex text yields Guid.Empty through ToGuid.
			var temp  = license.Replace("-", string.Empty).Replace(" ", string.Empty);
			var value = string.Format
			(
				"{0}-{1}-{2}-{3}-{4}",
				temp.Substring(0, 8),
				temp.Substring(8, 4),
				temp.Substring(12, 4),
				temp.Substring(16, 4),
				temp.Substring(20, 12)
			);

			var guid = value.ToGuid();

			return guid;
		}

		#endregion

		#region SecureString Methods

		public static SecureString ToSecureString(this string input)
		{
			// Null or empty input yields null rather than an empty SecureString.
			if (String.IsNullOrEmpty(input))
			{
				return null;
			}

			var secureString = new SecureString();

			for (int i = 0; i < input.Length; i++)
			{
				var character = input[i];

				secureString.AppendChar(character);
			}

			// Once MakeReadOnly is called, further changes to the returned SecureString throw.
			secureString.MakeReadOnly();

			return secureString;
		}

		public static string ToNormalString(this SecureString input)
		{
			if (input == null)
			{
				return null;
			}

			// The contents are copied into an unmanaged BSTR, which PtrToStringBSTR reads back and
			// then zeroes and frees; the returned string is ordinary managed memory.
			var ptr = SecureStringToBSTR(input);

			return PtrToStringBSTR(ptr);
		}

		private static IntPtr SecureStringToBSTR(SecureString ss)
		{
			return Marshal.SecureStringToBSTR(ss);
		}

		[PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
		private static string PtrToStringBSTR(IntPtr ptr)
		{
			// The read has to happen before ZeroFreeBSTR, because the pointer is invalid after it.
			var returnValue = Marshal.PtrToStringBSTR(ptr);

			Marshal.ZeroFreeBSTR(ptr);

			return returnValue;
		}

		#endregion

		#region Left/Right Methods

		/// <summary>
		/// "abcdef".Right(2) gives "ef", and a length beyond the string returns it whole; a
		/// negative length throws from Substring.
		/// </summary>
		public static string Right(this string s, int length)
		{
			var stringLength = s.Length;

			if (length > stringLength)
			{
				return s;
			}

			return s.Substring(stringLength - length, length);
		}

		/// <summary>
		/// "abcdef".Left(2) gives "ab", with the same whole-string and negative-length behaviour as
		/// Right.
		/// </summary>
		public static string Left(this string s, int length)
		{
			var stringLength = s.Length;

			if (length > stringLength)
			{
				return s;
			}

			return s.Substring(0, length);
		}

		#endregion

		#region SHA1 Hash Value Method

		public static string GetSHA1HashValue(this string original)
		{
			var tempValue = default(string);
			if (original == null) { return tempValue ; }
			try
			{
				// Encoding.Unicode produces UTF-16 little-endian bytes, two per character, so the
				// hash differs from one over the UTF-8 bytes of the same text. Null input returns
				// null, and exceptions go to HandleException and also return null.
				byte[] array = System.Text.Encoding.Unicode.GetBytes(original);
				tempValue = array.GetSHA1HashValue();
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
			}

			return tempValue;
		}

		#endregion
	}
}
