/*
 * Two separate reversible scramblers that fail softly. Encrypt/Decrypt add a password character to
 * each character code and write the sum as fixed-width hex. EncryptEx/DecryptEx optionally wrap
 * the bytes in four random salt bytes and run four keyed XOR-chaining passes, which the decryption
 * side undoes in mirror order. The string overloads of EncryptEx/DecryptEx only turn text into
 * bytes (Encoding.Default or UTF-16) around the byte overloads. Each public method forwards to a
 * private worker whose catch passes the exception to ExceptionHandler.HandleException and then
 * returns an empty string or empty array. Text only comes back through the matching pair with the
 * same password or key and the same shortEncryption, salt and convertToANSI flags.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GalvoMex.Obsolete
{
    [System.Obsolete("Build new stuff with the string extensions for Decrypt/Encrypt instead (use #pragma disable/restore 618 around legit uses.")]
    internal static class Crypto
    {
        // ********************************************************
        // * Encyption Decryption Functions *
        // ********************************************************
        #region Encryption Functions Section
        #region Calls to middle ground function section
        public static String Encrypt(String value, String password)
        {
            // Defaults to the four-hex-digit form, which keeps full 16-bit character codes.
            return Encrypt_Private(value, password, false);
        }

        public static String Encrypt(String value, String password, bool shortEncryption)
        {
            return Encrypt_Private(value, password, shortEncryption);
        }

        public static String EncryptEx(String value, long key, bool salt, bool convertToANSI)
        {
            return EncryptEx_Private(value, key, salt, convertToANSI);
        }

        /// <summary>
        /// Without salt the caller's array is scrambled in place and the same reference is
        /// returned; with salt a resized new array is returned.
        /// </summary>
        public static byte[] EncryptEx(byte[] value, long key, bool salt)
        {
            return EncryptEx_Private(value, key, salt);
        }
        #endregion
        #region Core encryption code
        /// <summary>
        /// Each character code is added to the password character at (i + 1) mod password length,
        /// reduced mod 65535 and cut to its last 2 (short) or 4 hex digits. Example: 'A' (65) with
        /// 'b' (98) gives 163, written "a3" short or "00a3" long. The short form keeps only the low
        /// byte, so only codes up to 255 come back through Decrypt.
        /// </summary>
        private static String Encrypt_Private(String value, String password, bool shortEncryption)
        {
            StringBuilder sb;
            String hex;
            long ulngCharValue;
            String returnString = String.Empty;
            try
            {

                // A null value makes Count() throw, which ends in the catch with the empty string.
                if (value.Count() == 0)
                    return returnString;

                if (password.Count() > 0)
                {
                    //Create a StringBuilder object to hold our encrpytion values
                    sb = new StringBuilder();
                    for (int i = 0; i < value.Count(); i++)
                    {
                        //Get ascii decimal value for the current character
                        ulngCharValue = value.Substring(i, 1).ToCharArray()[0];

                        // The password index starts at 1, so the first character uses password[1 %
                        // length]; Decrypt_Private uses the same offset.
                        if (shortEncryption)
                        {
                            //Add ascii value for current password character
                            ulngCharValue += password.Substring((i + 1) % password.Count(), 1).ToCharArray()[0];

                            // PadLeft before the cut guarantees at least two digits, so Substring
                            // never starts at a negative index.
                            hex = Convert.ToString(ulngCharValue % 65535, 16).PadLeft(2, '0');
                            hex = hex.Substring(hex.Count() - 2, 2);
                            sb.Append(hex);
                        }
                        else
                        {
                            //Add ascii value for current password character
                            ulngCharValue += password.Substring((i + 1) % password.Count(), 1).ToCharArray()[0];

                            // Same cut with four digits; the sum mod 65535 is at most 65534, so it
                            // never needs more than four.
                            hex = Convert.ToString(ulngCharValue % 65535, 16).PadLeft(4, '0');
                            hex = hex.Substring(hex.Count() - 4, 4);
                            sb.Append(hex);
                        }
                    }

                    //return our encrpytion value
                    returnString = sb.ToString();
                }
                else
                {
                    // An empty password returns the text unchanged, and Decrypt does the same, so
                    // the pair still round-trips.
                    returnString = value;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);

            }

            return returnString;
        }

        /// <summary>
        /// Turns the text into bytes, scrambles them with the byte overload, then packs the bytes
        /// back into a string that DecryptEx_Private unpacks the same way.
        /// </summary>
        private static String EncryptEx_Private(String value, long key, bool salt, bool convertToANSI)
        {
            String returnString = String.Empty;

            try
            {
                byte[] b;
                if (convertToANSI)
                    b = Encoding.Default.GetBytes(value);
                else
                    b = Encoding.Unicode.GetBytes(value);

                b = Crypto.EncryptEx(b, key, salt);
                if (convertToANSI)
                    returnString = Encoding.Default.GetString(b);
                else
                {
                    // Each byte pair is kept as one char, unchecked: decoding scrambled bytes as
                    // UTF-16 would replace a lone surrogate and lose those bytes.
                    char[] chars = new char[b.Length / 2];
                    // UTF-16 bytes come in pairs and the salt adds four, so b.Length is even and
                    // halving it drops nothing.
                    Buffer.BlockCopy(b, 0, chars, 0, chars.Length * 2);
                    returnString = new String(chars);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnString;
        }

        /// <summary>
        /// Adds optional salt, derives four sub-keys from the key and rewrites the bytes in four
        /// chained passes.
        /// </summary>
        private static byte[] EncryptEx_Private(byte[] value, long key, bool salt)
        {
            byte[] returnBytes = new byte[0];
            byte[] saltBytes;
            long key1, key2, key3, key4;
            int i, j, l;

            try
            {
                // Returning before salting means salted output always has at least five bytes,
                // which the decryption length check relies on.
                if (value.Length == 0)
                    return returnBytes;

                i = value.GetLowerBound(0);
                j = value.GetUpperBound(0);

                if (salt)
                {
                    // a little salt
                    j += 4;
                    // Array.Resize makes a new array, so the caller's array is untouched from
                    // here. Array.Copy handles the overlapping shift right by two, freeing both
                    // ends: [A B C] becomes [s0 s1 A B C s2 s3].
                    System.Array.Resize(ref value, j + 1);
                    System.Array.Copy(value, i, value, i + 2, value.Length - 4);
                    saltBytes = new byte[4];
                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                        rng.GetBytes(saltBytes);

                    value[i] = saltBytes[0];
                    value[i + 1] = saltBytes[1];
                    value[j - 1] = saltBytes[2];
                    value[j] = saltBytes[3];
                }

                // For a non-negative key the sub-keys fall in 11..243, 7..245, 5..245 and 3..253;
                // key 1000 gives 79, 51, 41 and 250. DecryptEx_Private derives them identically,
                // so both must change together.
                key1 = 11 + (key % 233);
                key2 = 7 + (key % 239);
                key3 = 5 + (key % 241);
                key4 = 3 + (key % 251);

                // chaos
                for (l = i + 1; l <= j; l++)
                    value[l] = (byte)(value[l] ^ value[l - 1] ^ ((key1 * value[l - 1]) % 256));

                // Each pass rewrites a byte from neighbours already rewritten in that same pass,
                // so running it in the opposite direction undoes it. DecryptEx_Private therefore
                // runs the four passes in reverse order.
                for (l = j - 1; l >= i; l--)
                    value[l] = (byte)(value[l] ^ value[l + 1] ^ ((key2 * value[l + 1]) % 256));

                // XORs with the byte two back and multiplies the byte one back, both already
                // updated; arrays under three bytes skip this pass and the last.
                for (l = i + 2; l <= j; l++)
                    value[l] = (byte)(value[l] ^ value[l - 2] ^ ((key3 * value[l - 1]) % 256));

                for (l = j - 2; l >= i; l--)
                    value[l] = (byte)(value[l] ^ value[l + 2] ^ ((key4 * value[l + 1]) % 256));

                // Without salt this is the caller's own array.
                returnBytes = value;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnBytes;
        }
        #endregion
        #endregion

        #region Decryption Functions Section
        #region Calls to middle ground function section
        public static String Decrypt(String value, String password)
        {
            return Decrypt_Private(value, password, false);
        }

        public static String Decrypt(String value, String password, bool shortEncryption)
        {
            return Decrypt_Private(value, password, shortEncryption);
        }

        public static String DecryptEx(String encrypted, long key, bool salt, bool convertToANSI)
        {
            return DecryptEx_Private(encrypted, key, salt, convertToANSI);
        }

        public static byte[] DecryptEx(byte[] encrypted, long key, bool salt)
        {
            return DecryptEx_Private(encrypted, key, salt);
        }
        #endregion
        #region Core decryption code
        /// <summary>
        /// The hex is read in groups of 2 or 4 digits, which must match the shortEncryption used to
        /// encrypt. The same password character (group index + 1 mod length) is subtracted. A group
        /// that is not valid hex is skipped without output.
        /// </summary>
        private static String Decrypt_Private(String value, String password, bool shortEncryption)
        {
            StringBuilder sb;
            String hex;
            String hex2;
            long ulngCharValue;
            String returnString = String.Empty;

            try
            {
                if (value.Count() == 0)
                    return returnString;

                //see if we even have a password
                if (password.Count() > 0)
                {
                    //create a stringbuilder to hold our unecrypted characters
                    sb = new StringBuilder();

                    //parse the array and get the real value back

                    if (shortEncryption)
                    {
                        // Steps two digits at a time; an odd trailing digit makes Substring throw,
                        // and the catch then returns the empty string.
                        for (int i = 0; i <= value.Count() - 1; i += 2)
                        {
                            //convert back to long from hex
                            hex = value.Substring(i, 2);

                            // Example: "a3" minus 'b' (98) gives 65, 'A'. A negative difference
                            // also lands right: "05" minus 98 is -93, and -93 & 0xFF is 163, the
                            // code that was encrypted.
                            if (long.TryParse(hex, NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out ulngCharValue))
                            {
                                //remove the decimal value of our password character
                                ulngCharValue -= password.Substring((i / 2 + 1) % password.Count(), 1).ToCharArray()[0];

                                //add it to the stringbuidler; only the low byte of the sum was kept
                                sb.Append((char)(ulngCharValue & 0xFF));
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i <= value.Count() - 1; i += 4)
                        {
                            //convert back to long from hex
                            hex2 = value.Substring(i, 4);

                            // Example: code 65502 with 'b' (98) summed to 65600, stored as 65.
                            // Then 65 - 98 = -33, and (-33 + 65535) % 65535 gives 65502 back.
                            if (long.TryParse(hex2, NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out ulngCharValue))
                            {
                                //remove the decimal value of our password character
                                ulngCharValue -= password.Substring((i / 4 + 1) % password.Count(), 1).ToCharArray()[0];
                                //add it to the stringbuidler; a sum that wrapped at 65535 is unwrapped
                                sb.Append((char)((ulngCharValue + 65535) % 65535));
                            }
                        }
                    }
                    returnString = sb.ToString();
                }
                else
                {
                    returnString = value;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnString;
        }

        /// <summary>
        /// Both flags must match the EncryptEx call; a mismatch changes how the bytes are split and
        /// decoded.
        /// </summary>
        private static String DecryptEx_Private(String encrypted, long key, bool salt, bool convertToANSI)
        {
            String returnString = String.Empty;

            try
            {
                byte[] b;
                if (convertToANSI)
                    b = Encoding.Default.GetBytes(encrypted);
                else
                {
                    // The chars are taken back as EncryptEx made them, lone surrogates included.
                    b = new byte[encrypted.Length * 2];
                    Buffer.BlockCopy(encrypted.ToCharArray(), 0, b, 0, b.Length);
                }

                b = Crypto.DecryptEx(b, key, salt);
                if (convertToANSI)
                    returnString = Encoding.Default.GetString(b);
                else
                    returnString = Encoding.Unicode.GetString(b);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnString;
        }

        /// <summary>
        /// Works on a copy, so the caller's array is left as it is. The passes undo
        /// EncryptEx_Private's in reverse order, then the salt is stripped.
        /// </summary>
        private static byte[] DecryptEx_Private(byte[] encrypted, long key, bool salt)
        {
            byte[] rb = default(byte[]);
            int i = -1;
            int j = -1;
            long key1, key2, key3, key4;
            int l;
            byte[] returnBytes = new byte[0];

            try
            {
                key1 = 11 + (key % 233);
                key2 = 7 + (key % 239);
                key3 = 5 + (key % 241);
                key4 = 3 + (key % 251);
                rb = new byte[encrypted.Length];
                Array.Copy(encrypted, rb, encrypted.Length);
                if (rb != null)
                {
                    i = rb.GetLowerBound(0);
                    j = rb.GetUpperBound(0);
                }

                // An empty input gives i = 0 and j = -1 and returns the empty array.
                if ((j == -1 && i == -1) || j < i)
                    return returnBytes;

                // chaos
                for (l = i; l <= j - 2; l++)
                    rb[l] = (byte)(rb[l] ^ rb[l + 2] ^ ((key4 * rb[l + 1]) % 256));

                // Undoes the third encryption pass. Running backwards, rb[l - 1] and rb[l - 2]
                // still hold the values that pass used when rb[l] is restored.
                for (l = j; l >= i + 2; l--)
                    rb[l] = (byte)(rb[l] ^ rb[l - 2] ^ ((key3 * rb[l - 1]) % 256));

                // Undoes the second encryption pass; going forward, rb[l + 1] is still the
                // neighbour that pass read.
                for (l = i; l <= j - 1; l++)
                    rb[l] = (byte)(rb[l] ^ rb[l + 1] ^ ((key2 * rb[l + 1]) % 256));

                // Undoes the first encryption pass; from the right end, each rb[l - 1] is still
                // the scrambled neighbour it was XORed with.
                for (l = j; l >= i + 1; l--)
                    rb[l] = (byte)(rb[l] ^ rb[l - 1] ^ ((key1 * rb[l - 1]) % 256));

                // salts are lame
                if (salt)
                {
                    // Salted output always has at least five bytes; four or fewer leave the empty
                    // result.
                    if ((1 + j - i) > 4)
                    {
                        // Shifts the data left over the two leading salt bytes. The resize then
                        // drops the two trailing salt bytes and the two stale bytes left before
                        // them: [s0 s1 A B C s2 s3] becomes [A B C].
                        System.Array.Copy(rb, i + 2, rb, i, 1 + j - i - 4);
                        System.Array.Resize(ref rb, rb.Length - 4);
                        returnBytes = rb;
                    }
                }
                else
                {
                    returnBytes = rb;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return returnBytes;
        }
        #endregion
        #endregion
    }
}
