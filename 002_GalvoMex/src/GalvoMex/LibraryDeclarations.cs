using System;
using System.Globalization;
using Microsoft.Win32;

namespace GalvoMex.Expressions
{
    /// <summary>
    /// Marker for the parts of a rule: checks, combinations and inversions.
    /// </summary>
    internal interface IExpression
    {
    }
}

namespace Elrovan.Io.Registry
{
    /// <summary>
    /// Root keys are spelled out in full, not abbreviated.
    /// </summary>
    internal static class Hkey
    {
        public const string LocalMachine = "HKEY_LOCAL_MACHINE";
        public const string CurrentUser = "HKEY_CURRENT_USER";
    }
}

namespace GalvoMex
{
    internal static class Constants
    {
        /// <summary>
        /// Seventeen digits, with 24-hour hours and milliseconds last, so these strings sort as
        /// text in time order.
        /// </summary>
        public const string dateformatFULLDATETIME4 = "yyyyMMddHHmmssfff";
        public const string dateformatDATE4 = "yyyyMMdd";
        public const string dateformatTIME4 = "HHmmss";
        public const string dateformatTIME5 = "HHmmssfff";
    }

    internal static class RegistryKeyExtensionMethods
    {
        /// <summary>
        /// Closes the key; a null key is left alone.
        /// </summary>
        public static void SafeClose(this RegistryKey key)
        {
            if (key != null)
            {
                key.Close();
            }
        }
    }

    static partial class StringExtensionMethods
    {
        /// <summary>
        /// Both null and "" give null. Whitespace-only text is returned unchanged.
        /// </summary>
        public static string ToNullIfEmpty(this string original)
        {
            return string.IsNullOrEmpty(original) ? null : original;
        }

        public static bool TryParseDecimal(this string original, out decimal value)
        {
            // The invariant culture always takes "." as the decimal point and "," as the group
            // separator, so "1,234.5" gives 1234.5 whatever the user's locale.
            return decimal.TryParse(original, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
        }

        public static bool TryParseInt(this string original, out int value)
        {
            // Integer style allows a sign and surrounding whitespace but no group separators, so
            // "1,000" fails.
            return int.TryParse(original, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
    }
}
