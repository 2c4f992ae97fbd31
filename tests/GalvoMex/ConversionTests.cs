/*
 * Checks the GalvoMex extension methods that turn strings into numbers, booleans, versions, enums,
 * dates and GUIDs, falling back to a supplied default. It also covers date formatting, year-week
 * numbers, hashing and string helpers, and both the obsolete Crypto class and password-based
 * string encryption.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using GalvoMex;
using GalvoMex.ExtensionMethods;
using GalvoMex.Obsolete;
using Xunit;

namespace Tests.GalvoMex
{
	[Collection("GalvoMex")]
	public class ConversionTests
	{
		public ConversionTests() { Lib.Init(); }

		[Fact]
		public void StringsConvertToValuesOrTheirDefaults()
		{
			Assert.Equal(12, "12".ToInt(0));
			Assert.Equal(-1, "x".ToInt(-1));
			// 1L << 40 is beyond int range, so the value only survives through ToLong.
			Assert.Equal(1L << 40, (1L << 40).ToString().ToLong(0));
			Assert.True("yes".ToBool(false));
			Assert.False("0".ToBool(true));
			// "maybe" is neither true nor false, so the default true is returned.
			Assert.True("maybe".ToBool(true));
			Assert.Equal(new Version(1, 2, 3), "1.2.3".ToVersion());
			Assert.Equal(DayOfWeek.Friday, "friday".ToEnum(true, DayOfWeek.Monday));
			// DayOfWeek counts from Sunday as 0, so 3 is Wednesday.
			Assert.Equal(DayOfWeek.Wednesday, 3.ToAnEnum<DayOfWeek>());

			Assert.Equal(new DateTime(2026, 1, 2), "20260102".ToDate());
			Assert.Equal(new DateTime(2026, 1, 2, 13, 4, 5), new DateTime(2026, 1, 2, 13, 4, 5).ToSortableString().ToDate());
			// Month 13 is invalid, so the default comes back.
			Assert.Equal(DateTime.MaxValue, "2026-13-45".ToDate(DateTime.MaxValue));

			var guid = Guid.NewGuid();
			Assert.Equal(guid, guid.ToString().ToGuid());
			Assert.Equal(Guid.Empty, "no guid".ToGuid());
			Assert.False(Guid.Empty.IsValid());

			// The expected text is the SHA-1 digest of "abc"; ToUpperInvariant makes the
			// comparison independent of the method's letter case.
			Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", System.Text.Encoding.ASCII.GetBytes("abc").GetSHA1HashValue().ToUpperInvariant());
			Assert.Equal("secret", "secret".ToSecureString().ToNormalString());
			Assert.Equal("ab", "abcd".Left(2));
			Assert.Equal("cd", "abcd".Right(2));
			// Both a and A are replaced: "abcA" becomes "xbcx", and the plain Replace then gives
			// "xBCx".
			Assert.Equal("xBCx", "abcA".ReplaceCaseInsensitive("a", "x").Replace("bc", "BC"));
		}

		[Fact]
		public void TimestampsOfEveryLengthReadAfternoonHoursAndWriteTheSameInAnyCulture()
		{
			var afternoon = new DateTime(2026, 1, 2, 13, 4, 5);
			Assert.Equal(afternoon, "20260102130405".ToDate());
			// Seventeen digits carry milliseconds, here 123.
			Assert.Equal(afternoon.AddMilliseconds(123), "20260102130405123".ToDate());
			// A one-digit fraction .1 means 100 ms.
			Assert.Equal(afternoon.AddMilliseconds(100), "2026-01-02T13:04:05.1".ToDate());
			Assert.Equal(afternoon.AddMilliseconds(123), "20260102130405123".ToDateFromFileTime());

			var culture = CultureInfo.CurrentCulture;
			try
			{
				// Under de-DE the output still uses slashes and colons, so the format does not
				// follow the current culture.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				Assert.Equal("2026/01/02 13:04:05", afternoon.ToSortableString());
			}
			finally { CultureInfo.CurrentCulture = culture; }

			// 1 to 3 January 2027 are in the last full Monday week of 2026.
			Assert.Equal(202652, new DateTime(2027, 1, 1).ToYearWeekNumber(CultureInfo.InvariantCulture));
			// The Monday that follows starts week 1 of the next year, giving 202701.
			Assert.Equal(202701, new DateTime(2027, 1, 4).ToYearWeekNumber(CultureInfo.InvariantCulture));
		}

		[Fact]
		public void ObsoleteCryptoGivesBackWhatItEncrypted()
		{
			Assert.Equal("Settings 42", Crypto.Decrypt(Crypto.Encrypt("Settings 42", "key"), "key"));
			Assert.Equal("Settings 42", Crypto.Decrypt(Crypto.Encrypt("Settings 42", "key", true), "key", true));
			// Scrambled with key 1, the UTF-16 bytes hold a lone surrogate.
			Assert.Equal("Settings 42 ä", Crypto.DecryptEx(Crypto.EncryptEx("Settings 42 ä", 1, false, false), 1, false, false));
		}

		[Fact]
		public void EncryptedTextDecryptsOnlyWithItsPassword()
		{
			// Encrypting the same text twice gives different ciphertext, yet both decrypt with
			// "pw".
			string cipher = "user settings ä".Encrypt("pw");
			Assert.NotEqual("user settings ä", cipher);
			Assert.NotEqual(cipher, "user settings ä".Encrypt("pw"));
			Assert.Equal("user settings ä", cipher.Decrypt("pw"));
			// A wrong key mostly fails the padding check; when the padding passes by chance, the text comes out garbled.
			string wrong;
			try { wrong = cipher.Decrypt("other"); }
			catch (CryptographicException) { wrong = null; }
			Assert.NotEqual("user settings ä", wrong);
		}
	}
}
