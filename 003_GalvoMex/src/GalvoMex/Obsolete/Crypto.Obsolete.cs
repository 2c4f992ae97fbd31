using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Data.Common;
using System.Linq;
using System.Data;

namespace GalvoMex.Obsolete
{
    [System.Obsolete("Build new stuff with the string extensions for Decrypt/Encrypt instead (use #pragma disable/restore 618 around legit uses.")]
    public static class Crypto
    {
        // The Encrypt method takes a password and encrypts each char of the value by adding
        // part of the password. The encrypted values are not unique - if you encrypted two
        // identical strings, you'd have identical encryptions - which is exploitable
        // by running through a list of common values in the encrypted column.
        // The EncryptEx method below can add salt, and scrambles the encrypted array so that salted
        // encrypted text is different every time the encryption method is used.

        /// <summary>
        /// Encrypts a string with a password.
        /// </summary>
        /// <param name="value">The value to be encrypted.</param>
        /// <returns>The encrypted string.</returns>
        public static string Encrypt(string value, string password)
        {
            #pragma warning disable 618
            return Encrypt_Private(value, password, false);
            #pragma warning restore 618
        }

        /// <summary>
        /// Encrypts a string with a password.
        /// </summary>
        /// <param name="value">The value to be encrypted.</param>
        /// <param name="shortEncryption">Toggles between short and long encryption methods.</param>
        /// <returns>The encrypted string.</returns>
        public static string Encrypt(string value, string password, bool shortEncryption)
        {
            #pragma warning disable 618
            return Encrypt_Private(value, password, shortEncryption);
            #pragma warning restore 618
        }

        /// <summary>
        /// Encrypts a string with a password.
        /// </summary>
        /// <param name="value">The value to be encrypted.</param>
        /// <param name="shortEncryption">Toggles between short and long encryption methods.</param>
        /// <returns>The encrypted string.</returns>
        private static string Encrypt_Private(string value, string password, bool shortEncryption)
        {
            string returnValue = string.Empty;

            try
            {
                // A null value or password throws and ends in the catch, where returnValue is
                // still the empty string.
                if (value.Length > 0)
                {
                    // if there is nothing to encrypt, then don't bother returning anything..
                    if (password.Length > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < value.Length; i += 1)
                        {
                            int e = value.Substring(i, 1).ToCharArray()[0];
                            // e is the UTF-16 code of the character plus a password character. The
                            // password is read from index 1 onwards, wrapping round, so with "ab"
                            // the characters use b, a, b, and so on. Decrypt applies the same (i +
                            // 1) offset per block.
                            e += password.Substring((i + 1) % password.Length, 1).ToCharArray()[0];
                            String enc;
                            if (shortEncryption) {
                              // Only the last two hex digits are kept, so the sum is cut to its
                              // low byte: 200 + 122 = 322 = 0x142 gives "42". Decrypt masks with
                              // 0xFF to restore it, which round-trips only characters below 256.
                              enc = string.Format("{0:X9}", e);
                              enc = enc.Substring(enc.Length - 2, 2);
                            } else {
                              // Four hex digits keep the low 16 bits, one block per character.
                              // Decrypt masks with 0xFFFF.
                              enc = string.Format("{0:X13}", e);
                              enc = enc.Substring(enc.Length - 4);
                            }
                            sb.Append(enc);
                        }
                        returnValue = sb.ToString();
                    }
                    else
                        returnValue = value;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return returnValue;
        }

        /// <summary>
        /// Encrypts a piece of data by "XOR"ing its bytes with neighbouring bytes and
        /// factors derived from a (long) key.
        /// NB The encrypted text may well contain unprintable characters, so be CAREFUL!       
        /// </summary>
        /// <param name="value">Cleartext value.</param>
        /// <param name="key">Value used to derive the scrambling factors.</param>
        /// <param name="salt">Whether to salt the cleartext before scrambling.</param>
        /// <param name="convertToANSI">Whether to convert from/to ANSI rather than Unicode.</param>
        /// <returns>The encrypted data.</returns>
        public static string EncryptEx(string value, long key, bool salt, bool convertToANSI)
        {
            return EncryptEx_Private(value, key, salt, convertToANSI);
        }
        private static string EncryptEx_Private(string value, long key, bool salt, bool convertToANSI)
        {
            string returnValue = string.Empty;

            try
            {
                byte[] encrypted =
                    (convertToANSI ? Encoding.Default.GetBytes(value) : Encoding.Unicode.GetBytes(value));
                encrypted = EncryptEx_Private(encrypted, key, salt);
                // The scrambled bytes are no valid UTF-16, so each byte pair becomes one char as it
                // is, and DecryptEx gets the same bytes back.
                if (convertToANSI)
                    returnValue = Encoding.Default.GetString(encrypted);
                else
                {
                    char[] chars = new char[encrypted.Length / 2];
                    Buffer.BlockCopy(encrypted, 0, chars, 0, encrypted.Length);
                    returnValue = new string(chars);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return returnValue;
        }

        /// <summary>
        /// Encrypts a byte array by "XOR"ing its bytes with neighbouring bytes and
        /// factors derived from a (long) key.
        /// NB The encrypted text may well contain unprintable characters, so be CAREFUL!       
        /// </summary>
        /// <param name="value">Byte array of data to encrypt.</param>
        /// <param name="key">Value used to derive the scrambling factors.</param>
        /// <param name="salt">Whether to salt the cleartext before scrambling.</param>
        /// <returns>The encrypted byte array.</returns>
        public static byte[] EncryptEx(byte[] value, long key, bool salt)
        {
            return EncryptEx_Private(value, key, salt);
        }
        private static byte[] EncryptEx_Private(byte[] value, long key, bool salt)
        {
            byte[] returnValue = new byte[0];

            try
            {
                // Empty input gets no salt and yields an empty array, which DecryptEx also maps to
                // an empty array.
                if (value.Length > 0)
                {
                    int ptr, ptrMin, ptrMax;
                    ptrMin = value.GetLowerBound(0);
                    ptrMax = value.GetUpperBound(0);
                    // Without salt the caller's array is scrambled in place and returned. With
                    // salt, Array.Resize makes a new array and the caller's array is left as it
                    // was.
                    if (salt)
                    {
                        ptrMax += 4;
                        System.Array.Resize(ref value, ptrMax + 1);
                        // Shifts the original bytes up by two, and Array.Copy handles the overlap.
                        // The layout becomes two salt bytes, the data, then two salt bytes.
                        // value.Length - 4 is the original length.
                        System.Array.Copy(value, ptrMin, value, ptrMin + 2, value.Length - 4);
                        byte[] saltBytes = new byte[4];
                        // Random salt makes each encryption of the same text differ. DecryptEx
                        // only strips these four bytes and never needs their values.
                        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                            random.GetBytes(saltBytes);
                        value[ptrMin] = saltBytes[0];
                        value[ptrMin + 1] = saltBytes[1];
                        value[ptrMax - 1] = saltBytes[2];
                        value[ptrMax] = saltBytes[3];
                    }
                    // For key 100 the factors are 30, 18, 23 and 55. A negative key gives negative
                    // remainders in C#, so the factors can be negative. DecryptEx derives the same
                    // ones, so the passes still invert.
                    long salt0 = 20 + (key % 45);
                    long salt1 = 10 + (key % 46);
                    long salt2 = 17 + (key % 47);
                    long salt3 = 43 + (key % 44);
                    // Each pass XORs a byte with a mask that depends only on a neighbour. This
                    // forward pass reads the byte before it after that byte has already changed.
                    // DecryptEx therefore undoes it last and runs it backwards, while that
                    // neighbour still holds its scrambled value. With a single unsalted byte no
                    // pass runs, and the byte comes back unchanged.
                    for (ptr = ptrMin + 1; ptr <= ptrMax; ptr += 1)
                        value[ptr] = (byte)(value[ptr] ^
                            value[ptr - 1] ^ ((salt3 * value[ptr - 1]) % 34));
                    for (ptr = ptrMax - 1; ptr >= ptrMin; ptr -= 1)
                        value[ptr] = (byte)(value[ptr] ^
                            value[ptr + 1] ^ ((salt0 * value[ptr + 1]) % 34));
                    // The distance-two passes XOR with the byte two places away, but the mask
                    // still comes from the adjacent byte.
                    for (ptr = ptrMin + 2; ptr <= ptrMax; ptr += 1)
                        value[ptr] = (byte)(value[ptr] ^
                            value[ptr - 2] ^ ((salt1 * value[ptr - 1]) % 34));
                    for (ptr = ptrMax - 2; ptr >= ptrMin; ptr -= 1)
                        value[ptr] = (byte)(value[ptr] ^
                            value[ptr + 2] ^ ((salt2 * value[ptr + 1]) % 34));
                    returnValue = value;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return returnValue;
        }

        /// <summary>
        /// Decrypts a string with a password.
        /// </summary>
        /// <param name="value">The value to be decrypted.</param>
        /// <returns>The decrypted string.</returns>
        public static string Decrypt(string value, string password)
        {
            #pragma warning disable 618
            return Decrypt_Private(value, password, false);
            #pragma warning restore 618
        }

        /// <summary>
        /// Decrypts a string with a password.
        /// </summary>
        /// <param name="value">The value to be decrypted.</param>
        /// <param name="shortEncryption">Toggles between short and long encryption methods.</param>
        /// <returns>The decrypted string.</returns>
        public static string Decrypt(string value, string password, bool shortEncryption)
        {
            #pragma warning disable 618
            return Decrypt_Private(value, password, shortEncryption);
            #pragma warning restore 618
        }

        /// <summary>
        /// Decrypts a string with a password.
        /// </summary>
        /// <param name="value">The value to be decrypted.</param>
        /// <param name="shortEncryption">Toggles between short and long encryption methods.</param>
        /// <returns>The decrypted string.</returns>
        private static string Decrypt_Private(string value, string password, bool shortEncryption)
        {
            string returnValue = string.Empty;

            try
            {
                if (value.Length > 0)
                {
                    // if there is no password, then just return the value as it is.
                    int i;
                    if (password.Length > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        if (shortEncryption) {
                            // A value whose length is not a multiple of 2 makes Substring throw at
                            // the last block, and the result is the empty string.
                            for (i = 0; i < value.Length; i += 2)
                            {
                                int e;
                                // The D9 format has no effect on a string argument, so the two hex
                                // digits are parsed as they are. A block that is not hex is
                                // skipped and adds nothing to the output.
                                if (Int32.TryParse(string.Format("{0:D9}",value.Substring(i,2)),
                                        System.Globalization.NumberStyles.HexNumber,
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        out e))
                                {
                                    // i / 2 is the character index, matching the (i + 1) password
                                    // offset in Encrypt. The difference is negative when the sum
                                    // had passed 255. For example, 0x42 - 122 = -56, and -56 &
                                    // 0xFF = 200 restores the character.
                                    e -= password.Substring((i / 2 + 1) % password.Length, 1).ToCharArray()[0];
                                    sb.Append((char)(e & 0xFF));
                                }
                            }
                        }
                        else
                        {
                            for (i = 0; i < value.Length; i += 4)
                            {
                                int e;
                                if (Int32.TryParse(string.Format("{0:D13}",value.Substring(i,4)),
                                        System.Globalization.NumberStyles.HexNumber,
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        out e))
                                {
                                    // i / 4 is the character index, matching Encrypt. The 0xFFFF
                                    // mask undoes the 16-bit cut.
                                    e -= password.Substring((i / 4 + 1) % password.Length, 1).ToCharArray()[0];
                                    sb.Append((char)(e & 0xFFFF));
                                }
                            }
                        }
                        returnValue = sb.ToString();
                    }
                    else
                        returnValue = value;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return returnValue;
        }

        /// <summary>
        /// Decrypts a piece of data after an "EncryptEx" process.
        /// </summary>
        /// <param name="encrypted">Encrypted value.</param>
        /// <param name="key">Value used to derive the scrambling factors.</param>
        /// <param name="salt">Whether the cleartext was salted before scrambling.</param>
        /// <param name="convertToANSI">Whether to convert from/to ANSI rather than Unicode.</param>
        /// <returns>The cleartext data.</returns>
        public static string DecryptEx(string encrypted, long key, bool salt, bool convertToANSI)
        {
            return DecryptEx_Private(encrypted, key, salt, convertToANSI);
        }
        private static string DecryptEx_Private(string encrypted, long key, bool salt, bool convertToANSI)
        {
            string returnValue = string.Empty;

            try
            {
                byte[] cleartext =
                    (convertToANSI ? Encoding.Default.GetBytes(encrypted) : new byte[encrypted.Length * 2]);
                if (!convertToANSI)
                    Buffer.BlockCopy(encrypted.ToCharArray(), 0, cleartext, 0, cleartext.Length);
                cleartext = DecryptEx_Private(cleartext, key, salt);
                if (convertToANSI)
                    returnValue = Encoding.Default.GetString(cleartext);
                else
                    returnValue = Encoding.Unicode.GetString(cleartext);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return returnValue;
        }

        /// <summary>
        /// Decrypts a piece of data after an "EncryptEx" process.
        /// </summary>
        /// <param name="encrypted">Encrypted value.</param>
        /// <param name="key">Value used to derive the scrambling factors.</param>
        /// <param name="salt">Whether the cleartext was salted before scrambling.</param>
        /// <returns>The cleartext data.</returns>
        public static byte[] DecryptEx(byte[] encrypted, long key, bool salt)
        {
            return DecryptEx_Private(encrypted, key, salt);
        }
        private static byte[] DecryptEx_Private(byte[] encrypted, long key, bool salt)
        {
            byte[] returnValue = new byte[0];

            try
            {
                byte[] cleartext;
                long salt0 = 20 + (key % 45);
                long salt1 = 10 + (key % 46);
                long salt2 = 17 + (key % 47);
                long salt3 = 43 + (key % 44);
                // Working on a copy leaves the caller's array unchanged.
                cleartext = new byte[encrypted.Length];
                System.Array.Copy(encrypted, cleartext, encrypted.Length);
                int ptr, ptrMin=-1, ptrMax=-1;
                if (cleartext != null)
                {
                    ptrMin = cleartext.GetLowerBound(0);
                    ptrMax = cleartext.GetUpperBound(0);
                }
                // An empty array has lower bound 0 and upper bound -1, so it returns the empty
                // array here.
                if (ptrMax == -1 && ptrMin == -1 || ptrMax < ptrMin)
                    return returnValue;
                // The passes run in the reverse order of EncryptEx, each in the opposite
                // direction. That way every mask is computed from a neighbour that still holds the
                // value EncryptEx used.
                for (ptr = ptrMin; ptr <= ptrMax - 2; ptr += 1)
                    cleartext[ptr] = (byte)(cleartext[ptr] ^
                        cleartext[ptr + 2] ^ ((salt2 * cleartext[ptr + 1]) % 34));
                for (ptr = ptrMax; ptr >= ptrMin + 2; ptr -= 1)
                    cleartext[ptr] = (byte)(cleartext[ptr] ^
                        cleartext[ptr - 2] ^ ((salt1 * cleartext[ptr - 1]) % 34));
                for (ptr = ptrMin; ptr <= ptrMax - 1; ptr += 1)
                    cleartext[ptr] = (byte)(cleartext[ptr] ^
                        cleartext[ptr + 1] ^ ((salt0 * cleartext[ptr + 1]) % 34));
                for (ptr = ptrMax; ptr >= ptrMin + 1; ptr -= 1)
                    cleartext[ptr] = (byte)(cleartext[ptr] ^
                        cleartext[ptr - 1] ^ ((salt3 * cleartext[ptr - 1]) % 34));
                if (salt)
                {
                    // Salted data must be longer than four bytes. Four or fewer bytes leave the
                    // empty array as the result.
                    if (1 + ptrMax - ptrMin > 4)
                    {
                        // Moving the data down by two drops the two leading salt bytes, and the
                        // resize then cuts off the two trailing ones.
                        System.Array.Copy(cleartext, ptrMin + 2, cleartext, ptrMin, 1 + ptrMax - ptrMin - 4);
                        System.Array.Resize(ref cleartext, cleartext.Length - 4);
                        returnValue = cleartext;
                    }
                }
                else
                    returnValue = cleartext;
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return returnValue;
        }
    }
}
