using System;
using System.Security.Cryptography;
using GalvoMex;
using GalvoMex.ExtensionMethods;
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
			Assert.Equal(1L << 40, (1L << 40).ToString().ToLong(0));
			Assert.True("yes".ToBool(false));
			Assert.False("0".ToBool(true));
			Assert.True("maybe".ToBool(true));
			Assert.Equal(new Version(1, 2, 3), "1.2.3".ToVersion());
			Assert.Equal(DayOfWeek.Friday, "friday".ToEnum(true, DayOfWeek.Monday));
			Assert.Equal(DayOfWeek.Wednesday, 3.ToAnEnum<DayOfWeek>());

			Assert.Equal(new DateTime(2026, 1, 2), "20260102".ToDate());
			Assert.Equal(new DateTime(2026, 1, 2, 13, 4, 5), new DateTime(2026, 1, 2, 13, 4, 5).ToSortableString().ToDate());
			Assert.Equal(DateTime.MaxValue, "2026-13-45".ToDate(DateTime.MaxValue));

			var guid = Guid.NewGuid();
			Assert.Equal(guid, guid.ToString().ToGuid());
			Assert.Equal(Guid.Empty, "no guid".ToGuid());
			Assert.False(Guid.Empty.IsValid());

			Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", System.Text.Encoding.ASCII.GetBytes("abc").GetSHA1HashValue().ToUpperInvariant());
			Assert.Equal("secret", "secret".ToSecureString().ToNormalString());
			Assert.Equal("ab", "abcd".Left(2));
			Assert.Equal("cd", "abcd".Right(2));
			Assert.Equal("xBCx", "abcA".ReplaceCaseInsensitive("a", "x").Replace("bc", "BC"));
		}

		[Fact]
		public void EncryptedTextDecryptsOnlyWithItsPassword()
		{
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
