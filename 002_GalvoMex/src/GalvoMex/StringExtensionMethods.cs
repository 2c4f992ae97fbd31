using System;
using System.Text;

namespace GalvoMex
{
	static partial class StringExtensionMethods
	{
		/// <summary>
		/// Pads the tokens of a string with a desired width.
		/// </summary>
		/// <param name="original">Original string.</param>
		/// <param name="splitChar">Char for splitting the nested strings.</param>
		/// <param name="splitOptions">Split options.</param>
		/// <param name="partDesiredWidth">The separated word's desired width. Pads with blanks.</param>
		/// <param name="partPaddingChar">The char for padding the separated string parts.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static string PadLeftParts(this string original, char splitChar, StringSplitOptions splitOptions, int partDesiredWidth, char partPaddingChar)
		{
			int i;
			string[] strArray;
			string output = original;

			// With RemoveEmptyEntries, empty parts are dropped before the join, so adjacent
			// separators collapse. For example, "a,,b" becomes two parts, not three.
			strArray = original.Split(new char[] { splitChar }, splitOptions);
			i = 0;

			while (i < strArray.Length)
			{
				// PadLeft never truncates, so parts already at or above the width stay as they
				// are. For example, "7.15" split on '.' with width 2 and '0' gives "07.15". A
				// negative width throws and is not caught.
				strArray[i] = strArray[i].PadLeft(partDesiredWidth, partPaddingChar);
				i++;
			}

			output = string.Join(splitChar.ToString(), strArray);

			return output;
		}

		/// <summary>
		/// Pads the tokens of a string with a desired width.
		/// </summary>
		/// <param name="original">Original string.</param>
		/// <param name="splitChar">Char for splitting the nested strings.</param>
		/// <param name="splitOptions">Split options.</param>
		/// <param name="partDesiredWidth">The separated word's desired width. Pads with blanks.</param>
		/// <param name="partPaddingChar">The char for padding the separated string parts.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static string PadRightParts(this string original, char splitChar, StringSplitOptions splitOptions, int partDesiredWidth, char partPaddingChar)
		{
			int i;
			string[] strArray;
			string output = original;

			strArray = original.Split(new char[] { splitChar }, splitOptions);
			i = 0;

			while (i < strArray.Length)
			{
				// PadRight never truncates either. For example, "ab,c" with width 3 and '-' gives
				// "ab-,c--".
				strArray[i] = strArray[i].PadRight(partDesiredWidth, partPaddingChar);
				i++;
			}

			output = string.Join(splitChar.ToString(), strArray);

			return output;
		}

		/// <summary>
		/// Determines whether a string's collation value is greater than another's.
		/// </summary>
		/// <param name="original">The original string being evaluated.</param>
		/// <param name="compareValue">What to compare with.</param>
		/// <returns>Boolean.</returns>
		/// <remarks></remarks>
		public static bool GreaterThan(this string original, string compareValue)
		{
			// string.Compare here is culture-sensitive and case-sensitive, and a null string sorts
			// before any non-null string. Two nulls compare as equal.
			return string.Compare(original, compareValue) > 0;
		}

		/// <summary>
		/// Determines whether a string's collation value is less than another's.
		/// </summary>
		/// <param name="original">The original string being evaluated.</param>
		/// <param name="compareValue">What to compare with.</param>
		/// <returns>Boolean.</returns>
		/// <remarks></remarks>
		public static bool LessThan(this string original, string compareValue)
		{
			return string.Compare(original, compareValue) < 0;
		}

		/// <summary>
		/// Determines whether a string's collation value is equal to another's.
		/// </summary>
		/// <param name="original">The original string being evaluated.</param>
		/// <param name="compareValue">What to compare with.</param>
		/// <returns>Boolean.</returns>
		/// <remarks></remarks>
		public static bool EqualTo(this string original, string compareValue)
		{
			// Equality here follows the culture sort order, not ordinal equality, so it can differ
			// from the == operator for some culturally equivalent strings.
			return string.Compare(original, compareValue) == 0;
		}

		/// <summary>
		/// Determines whether a string's collation value is greater than or equal to another's.
		/// </summary>
		/// <param name="original">The original string being evaluated.</param>
		/// <param name="compareValue">What to compare with.</param>
		/// <returns>Boolean.</returns>
		/// <remarks></remarks>
		public static bool GreaterThanOrEqualTo(this string original, string compareValue)
		{
			return string.Compare(original, compareValue) >= 0;
		}

		/// <summary>
		/// Determines whether a string's collation value is less than or equal to another's.
		/// </summary>
		/// <param name="original">The original string being evaluated.</param>
		/// <param name="compareValue">What to compare with.</param>
		/// <returns>Boolean.</returns>
		/// <remarks></remarks>
		public static bool LessThanOrEqualTo(this string original, string compareValue)
		{
			return string.Compare(original, compareValue) <= 0;
		}

		/// <summary>
		/// Replaces.
		/// </summary>
		/// <param name="original">The original.</param>
		/// <param name="pattern">The pattern.</param>
		/// <param name="replacement">The replacement.</param>
		/// <param name="ignoreCase">if set to <c>true</c> [ignore case].</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static string Replace(this string original, string pattern, string replacement, bool ignoreCase)
		{
			// A case-insensitive replace compares ordinally, while a case-sensitive one uses the
			// current culture.
			return original.Replace(pattern, replacement, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.CurrentCulture, -1);
		}

		//
		// Summary:
		//     Returns a new string in which all occurrences of a specified string in the
		//     current instance are replaced with another specified string, using the provided
		//     comparison type.
		//
		// Parameters:
		//   pattern:
		//     The string to be replaced.
		//
		//   replacement:
		//     The string that replaces all occurrences of pattern.
		//
		//   comparisonType:
		//     One of the enumeration values that determines how the pattern is searched
		//     within this instance.
		//
		// Returns:
		//     A string that is equivalent to the current string except that all instances
		//     of pattern are replaced with replacement, using the provided comparison type.
		public static string Replace(this string original, string pattern, string replacement, StringComparison comparisonType)
		{
			return original.Replace(pattern, replacement, comparisonType, -1);
		}

		/// <summary>
		/// Replaces.
		/// </summary>
		/// <param name="original">The original.</param>
		/// <param name="pattern">The pattern.</param>
		/// <param name="replacement">The replacement.</param>
		/// <param name="comparisonType">Type of the comparison.</param>
		/// <param name="stringBuilderInitialSize">Size of the string builder initial.</param>
		/// <returns></returns>
		/// <remarks>Workhorse.</remarks>
		private static string Replace(this string original, string pattern, string replacement, StringComparison comparisonType, int stringBuilderInitialSize)
		{
			if (original == null)
				return null;

			// An empty pattern would match at every position and never advance, so the input is
			// returned unchanged instead.
			if (string.IsNullOrEmpty(pattern))
				return original;

			int prevPos = 0;
			int pos;
			int length = pattern.Length;
			StringBuilder result = default(StringBuilder);

			if (stringBuilderInitialSize < 0)
			{
				// When no size is given, the builder starts at the source length, capped at 4096
				// characters. It still grows beyond that if the result is longer.
				result = new StringBuilder(Math.Min(4096, original.Length));
			}
			else
			{
				result = new StringBuilder(stringBuilderInitialSize);
			}

			//Loop through as many occurrences as we can
			pos = original.IndexOf(pattern, comparisonType);
			// The search resumes after the end of each match, so occurrences never overlap. For
			// example, replacing "aa" in "aaa" finds only the first pair and gives the replacement
			// followed by "a".
			while (pos >= 0)
			{
				//Append from the last position through to before the next occurrence
				result.Append(original, prevPos, pos - prevPos);

				//Append the new string in place of the old one
				result.Append(replacement);

				//Update the last position, account for the length of the search pattern
				prevPos = pos + length;

				//Reset search
				pos = original.IndexOf(pattern, prevPos, comparisonType);
			}

			//Append anything left after the last occurrence
			result.Append(original, prevPos, original.Length - prevPos);

			return result.ToString();
		}

		/// <summary>
		/// Shortens this string's length.
		/// </summary>
		/// <param name="original">The original.</param>
		/// <param name="length">The length.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static string Shorten(this string original, int length)
		{
			string output = original;

			try
			{
				// A negative length makes Substring throw. The exception is logged and the
				// original is returned. A null original is logged the same way and comes back as
				// null.
				if (original.Length > length) output = original.Substring(0, length);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return output;
		}

		/// <summary>
		/// Converts to <see cref="System.Boolean"/>.
		/// </summary>
		/// <param name="original">The original.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static bool ToBool(this string original, bool defaultValue)
		{
			bool output = defaultValue;

			try
			{
				// Only the values that move away from defaultValue are checked. Anything else,
				// including null, empty or unrecognised text, keeps defaultValue.
				if (defaultValue == true) //We're converting to the non-default state
				{
					string _bool = (original.ToNullIfEmpty() ?? string.Empty).Trim();

					if (_bool != null)
					{
						//'We'll only bother to handle this if the value is not the default (only interested in the False state truth values)
						if (_bool.Equals("0") || _bool.Equals("False"))
						{
							output = false;
						}
					}
				}
				else //We're converting to the non-default state
				{
					string _bool = (original.ToNullIfEmpty() ?? string.Empty).Trim();

					if (_bool != null)
					{
						//'We'll only bother to handle this if the value is not the default (only interested in the True state truth values)
						switch (_bool)
						{
							// These matches are case-sensitive as well, so "true" keeps
							// defaultValue.
							case "1":
							case "-1":
							case "True":
								output = true;
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return output;
		}

		/// <summary>
		/// Converts to <see cref="System.Guid"/>.
		/// </summary>
		/// <param name="original">The original.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static Guid ToGuid(this string original)
		{
			Guid output = Guid.Empty;

			try
			{
				// Null or blank text gives Guid.Empty without an attempt to parse. Malformed text
				// also gives Guid.Empty, and nothing is logged because the catch is empty.
				if (!string.IsNullOrWhiteSpace(original))
				{
					output = new Guid(original);
				}
			}
			catch { }

			return output;
		}

		/// <summary>
		/// Converts to <see cref="System.DateTime"/>.
		/// </summary>
		/// <param name="original">The original.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static DateTime ToDate(this string original)
		{
			return original.ToDate(DateTime.MinValue);
		}

		/// <summary>
		/// The overload without a default returns DateTime.MinValue on any failure.
		/// </summary>
		public static DateTime ToDate(this string original, string format)
		{
			return original.ToDate(format, DateTime.MinValue);
		}

		/// <summary>
		/// Converts to <see cref="System.DateTime"/>.
		/// </summary>
		/// <param name="original">The original.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static DateTime ToDate(this string original, DateTime defaultValue)
		{
			string format = string.Empty;

			//We'll assume that the string is formatted using one of the .NET DateTime default formatting strings, to salvage the conversion
			switch ((original ?? string.Empty).Length)
			{
				case 14:
					// The date part of the full format is cut to the length of the date-only
					// format and a time format is appended, so the combined layout must match the
					// 14- or 17-character input exactly.
					format = Constants.dateformatFULLDATETIME4.Substring(0, Constants.dateformatDATE4.Length) + Constants.dateformatTIME4;
					break;
				case 17:
					format = Constants.dateformatFULLDATETIME4.Substring(0, Constants.dateformatDATE4.Length) + Constants.dateformatTIME5;
					break;
				case 8:
					format = Constants.dateformatTIME4;
					break;
				default:
					return defaultValue;
			}

			return original.ToDate(format, defaultValue);
		}

		public static DateTime ToDate(this string original, string format, DateTime defaultValue)
		{
			DateTime output = defaultValue;

			try
			{
				decimal @decimal = default(decimal);

				// Only text that also parses as a decimal goes on to the exact date parse, so
				// input with separators such as slashes or colons falls back to defaultValue
				// unless TryParseDecimal accepts it.
				if (original.TryParseDecimal(out @decimal))
				{
					//Use the .NET object to parse the date value
					DateTime dateValue = default(DateTime);
					// The exact parse is done with the shared default culture rather than the
					// current thread culture, so results do not vary with the machine's regional
					// settings.
					bool wasParsed = DateTime.TryParseExact(original, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateValue);

					if (wasParsed == true)
					{
						output = dateValue;
					}
					else
					{
						output = defaultValue;
					}
				}
			}
			catch { }

			return output;
		}

		/// <summary>
		/// Converts to <see cref="System.Int32"/>.
		/// </summary>
		/// <param name="original">The original.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static int ToInt(this string original)
		{
			return original.ToInt(0);
		}

		/// <summary>
		/// Converts to <see cref="System.Int32"/>.
		/// </summary>
		/// <param name="original">The original.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static int ToInt(this string original, int defaultValue)
		{
			int output = defaultValue;

			try
			{
				int @int = default(int);

				// If parsing fails, defaultValue is returned. ToInt() with no argument therefore
				// maps unparsable text to 0.
				if (original.TryParseInt(out @int))
				{
					output = @int;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return output;
		}

		/// <summary>
		/// Converts to an <see cref="System.Enum"/>.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="original">The original.</param>
		/// <param name="ignoreCase">if set to <c>true</c> [ignore case].</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static T ToEnum<T>(this string original, bool ignoreCase, T defaultValue) where T : struct
		{
			// This check sits outside the try block, so a non-enum T always reaches the caller as
			// an exception instead of falling back to defaultValue.
			if (!typeof(T).IsEnum)
			{
				throw new ArgumentException("String original must be an Enumeration");
			}

			T output = defaultValue;

			try
			{
				// Enum.Parse also accepts numeric text and comma-separated names, so a value that
				// matches no defined member can still be returned. A null or unmatched string is
				// logged and defaultValue is kept.
				output = (T)Enum.Parse(typeof(T), original, ignoreCase);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return output;
		}

		/// <summary>
		/// Encrypts the string using the same algorithm set as what's currently used in the <see cref="Obsolete.Crypto"></see>.
		/// </summary>
		/// <param name="original"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static string Encrypt(this string original, string password)
		{
			// All work, including how null input or a null password is handled, is done in
			// Obsolete.Crypto.
			return Obsolete.Crypto.Encrypt(original, password);
		}

		/// <summary>
		/// Decrypts the string using the same algorithm set as what's currently used in the <see cref="Obsolete.Crypto"/>
		/// </summary>
		/// <param name="original"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static string Decrypt(this string original, string password)
		{
			// Decryption must be given the same password that was used to encrypt.
			return Obsolete.Crypto.Decrypt(original, password);
		}
	}
}
