/*
 * Turns strings and byte arrays into scrambled forms and back with two separate schemes. Encrypt
 * and Decrypt add a password byte to each character's first encoded byte and write each sum as a
 * fixed-width text chunk. Chunks are two characters wide in short mode and four otherwise.
 * EncryptEx and DecryptEx derive four multipliers from a numeric key and run four chained XOR
 * passes over the bytes, optionally wrapping them in two random bytes at each end; their string
 * overloads only convert text to bytes and back around the byte versions. Each decrypt call needs
 * the same password or key and the same short, salt and ANSI flags as the encrypt call that
 * produced its input. Every private worker catches any exception, passes it to
 * Tracker.Instance.Report and returns its result variable as it stands, so callers never see the
 * exception.
 */
namespace GalvoMex.Obsolete
{
    using System;
    using System.Linq;
    using System.Text;

    [Obsolete("Build new stuff with the string extensions for Decrypt/Encrypt instead (use #pragma disable/restore 618 around legit uses.")]
    static class Crypto
    {
        /// <summary>
        /// Convert the value to encrypt to hexa values based upon their ascii value and a password.
        /// </summary>
        public static string Encrypt(string value, string password)
        {
            // Defaults to four characters per chunk, the same width that Decrypt(value, password)
            // assumes.
            return Encrypt(value, password, false);
        }

        /// <summary>
        /// Convert the value to encrypt to hexa values based upon their ascii value and a password.
        /// </summary>
        /// <param name="shortEncryption">Tells if the encryption result must be shorter than the original string (meaningful only for ANSI i.e. 1 char -> 2 chars, non ANSI i.e. 2+ chars-> 4+ chars).</param>
        public static string Encrypt(string value, string password, bool shortEncryption)
        {
            return Encrypt_Private(value, password, shortEncryption);
        }
        private static string Encrypt_Private(string value, string password, bool shortEncryption)
        {
            string encryptedValue = string.Empty;
            try
            {
                // A null value throws here; the catch reports it and the empty string is returned.
                // An empty value returns empty whatever the password is.
                if (value.Length == 0)
                    return encryptedValue;

                int valueAsciiCode = 0;
                System.Text.StringBuilder result;

                // An empty password returns the value unchanged, and Decrypt does the same, so the
                // pair still round-trips.
                if (password.Length > 0)
                {
                    result = new StringBuilder();
                    for (int i = 0; i < value.Length; i++)
                    {
                        // Only the first byte that Encoding.Default produces for the character is
                        // used.
                        valueAsciiCode = Encoding.Default.GetBytes(value.Substring(i, 1))[0];
                        // The password index starts one ahead and wraps. With password "abc",
                        // characters 0, 1, 2 and 3 take 'b', 'c', 'a' and 'b'. Decrypt derives the
                        // same index from the chunk position.
                        valueAsciiCode += Encoding.Default.GetBytes(password.Substring((i + 1) % password.Length, 1))[0];

                        if (shortEncryption)
                        {
                            // The prefix pads the text in front, and only the last two characters
                            // are kept, so each source character yields exactly two characters.
                            // Higher digits of a large sum are dropped, and Decrypt compensates
                            // for this.
                            encryptedValue = ELROVANString.Constant.N2 + (valueAsciiCode % 65535).ToString(ELROVANString.Constant.X);
                            encryptedValue = encryptedValue.Substring(encryptedValue.Length - 2, 2);
                            result.Append(encryptedValue);
                            continue;
                        }

                        // The same padding keeps four characters per source character, and Decrypt
                        // reads them back in steps of four.
                        encryptedValue = ELROVANString.Constant.N4 + (valueAsciiCode % 65535).ToString(ELROVANString.Constant.X);
                        encryptedValue = encryptedValue.Substring(encryptedValue.Length - 4, 4);
                        result.Append(encryptedValue);
                    }
                    // The result is assigned only after the whole loop succeeds.
                    encryptedValue = result.ToString();
                }
                else
                    encryptedValue = value;
            }
            catch (Exception ex) { System.Windows.Tracker.Instance.Report(ex); }
            return encryptedValue; 
        }

        /// <summary>
        /// Pass false as ConvertToANSI only if you want to Encrypt non ANSI chars (we will not make the conversion).
        /// <para/>Stop using this method as soon as possible, use SecureString class or the overload that takes a byte[] parameter instead.
        /// </summary>
        public static string EncryptEx(string value, long key, bool salt, bool convertToANSI)
        {
            return EncryptEx_Private(value, key, salt, convertToANSI);
        }
        private static string EncryptEx_Private(string value, long key, bool salt, bool convertToANSI)
        {
            string encrypted = string.Empty;
            try
            {
                //Encrypt 8 bit per time.
                byte[] encryptedValue = convertToANSI ?
                    Encoding.Default.GetBytes(value) : Encoding.UTF8.GetBytes(value);

                // The encodings must pair with DecryptEx. ANSI mode uses Encoding.Default both
                // ways; otherwise text enters as UTF-8 and the scrambled bytes leave through code
                // page 28591, which DecryptEx uses to get the same bytes back.
                encryptedValue = EncryptEx_Private(encryptedValue, key, salt);
                encrypted = convertToANSI ?
                    Encoding.Default.GetString(encryptedValue) : Encoding.GetEncoding(28591).GetString(encryptedValue);
            }
            catch (Exception ex) { System.Windows.Tracker.Instance.Report(ex); }
            return encrypted;
        }

        public static byte[] EncryptEx(byte[] value, long key, bool salt)
        {
            return EncryptEx_Private(value, key, salt);
        }
        private static byte[] EncryptEx_Private(byte[] value, long key, bool salt)
        {
            byte[] result = new byte[] { };
            try
            {
                // A null array throws here and is reported, and the empty array is returned.
                if (value.Length == 0) return result;

                // Each multiplier is an offset plus the key's remainder; for example, key 1000
                // gives K1 79, K2 51, K3 41 and K4 250. DecryptEx computes identical values.
                long K1 = 11 + key % 233;
                long K2 = 7 + key % 239;
                long K3 = 5 + key % 241;
                long K4 = 3 + key % 251;

                int saltIndex1 = value.GetLowerBound(0);
                int saltIndex2 = value.GetUpperBound(0);

                if (salt)
                {
                    // Salting grows the array by four and shifts the original bytes two places
                    // right, so ABC becomes r r A B C r r. Array.Resize allocates a new array,
                    // which leaves the caller's array untouched; without salt, the passes below
                    // write into the caller's array.
                    saltIndex2 += 4;
                    Array.Resize(ref value, saltIndex2 + 1);
                    Array.Copy(value, saltIndex1, value, saltIndex1 + 2, value.Length - 4);

                    Random r = new Random((int)DateTime.Now.Ticks);
                    value[saltIndex1 + 0] = (byte)r.Next(0, 255);
                    value[saltIndex1 + 1] = (byte)r.Next(0, 255);
                    value[saltIndex2 - 1] = (byte)r.Next(0, 255);
                    value[saltIndex2] = (byte)r.Next(0, 255);
                }

                // % binds tighter than ^, so each step computes byte ^ neighbour ^ ((K *
                // neighbour) % 256). Each pass reads neighbours it has already rewritten, which
                // chains every byte to all bytes before it in forward passes or after it in
                // backward passes. A one-byte unsalted input runs through no pass and comes back
                // unchanged.
                int pos = saltIndex1 + 1;
                for (; pos <= saltIndex2; pos++)
                    value[pos] = (byte)(value[pos] ^ value[pos - 1] ^ (K1 * value[pos - 1]) % 256);

                for (pos = saltIndex2 - 1; pos >= saltIndex1; pos--)
                    value[pos] = (byte)(value[pos] ^ value[pos + 1] ^ (K2 * value[pos + 1]) % 256);

                // This pair of passes XORs with the byte two places away but multiplies the
                // adjacent one.
                for (pos = saltIndex1 + 2; pos <= saltIndex2; pos++)
                    value[pos] = (byte)(value[pos] ^ value[pos - 2] ^ (K3 * value[pos - 1]) % 256);

                for (pos = saltIndex2 - 2; pos >= saltIndex1; pos--)
                    value[pos] = (byte)(value[pos] ^ value[pos + 2] ^ (K4 * value[pos + 1]) % 256);

                result = value;
            }
            catch (Exception ex) { System.Windows.Tracker.Instance.Report(ex); }
            return result;
        }

        /// <summary>
        /// Convert a hexadecimal text result into original string.
        /// <para/>Stop using this method as soon as possible, use SecureString.ToString() or the overload that takes a byte[] parameter instead.
        /// </summary>
        public static string Decrypt(string value, string password)
        {
            return Decrypt(value, password, false);
        }

        /// <summary>
        /// Convert a hexadecimal text result into original string.
        /// </summary>
        /// <param name="shortEncryption">Tells if the encryption result must be shorter than the original string (meaningful only for ANSI i.e. 1 char -> 2 chars, non ANSI i.e. 2+ chars-> 4+ chars).</param>
        public static string Decrypt(string value, string password, bool shortEncryption)
        {
            return Decrypt_Private(value, password, shortEncryption);
        }
        private static string Decrypt_Private(string value, string password, bool shortEncryption)
        {
            int valueAsciiCode = 0;
            string decryptedValue = string.Empty;
            try
            {
                if (value.Length == 0)
                    return decryptedValue;

                System.Text.StringBuilder result;

                if (password.Length > 0)
                {
                    result = new StringBuilder();
                    if (shortEncryption)
                    {
                        for (int i = 0; i < value.Length; i += 2)
                        {
                            // A chunk that fails to parse is skipped, so its character is missing
                            // from the output. A trailing chunk shorter than two characters makes
                            // Substring throw; that is reported, and the result stays empty.
                            if (!int.TryParse(ELROVANString.Constant.N2 + value.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out valueAsciiCode))
                                continue;
                            // i / 2 is the source character index, so this picks the same password
                            // character Encrypt used.
                            valueAsciiCode -= Encoding.Default.GetBytes(password.Substring((i / 2 + 1) % password.Length, 1))[0];
                            // Only two characters were kept, so a sum above 255 can parse smaller
                            // than the password byte. For example, 5 − 100 = −95, and adding 256
                            // gives 161.
                            if (valueAsciiCode < 0) valueAsciiCode += 256;

                            result.Append((char)(valueAsciiCode % 65535));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < value.Length; i += 4)
                        {
                            if (!int.TryParse(ELROVANString.Constant.Hexa + value.Substring(i, 4), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out valueAsciiCode))
                                continue;
                            // i / 4 is the source character index, which matches Encrypt's
                            // password character.
                            valueAsciiCode -= Encoding.Default.GetBytes(password.Substring((i / 4 + 1) % password.Length, 1))[0];

                            result.Append((char)(valueAsciiCode % 65535));
                        }
                    }
                    decryptedValue = result.ToString();
                }
                else
                    decryptedValue = value;
            }
            catch (Exception ex) { System.Windows.Tracker.Instance.Report(ex); }
            return decryptedValue;
        }

        public static string DecryptEx(string encrypted, long key, bool salt, bool convertToANSI)
        {
            return DecryptEx_Private(encrypted, key, salt, convertToANSI);
        }
        private static string DecryptEx_Private(string encrypted, long key, bool salt, bool convertToANSI)
        {
            string decrypted = string.Empty;
            try
            {
                // The convertToANSI flag must match the EncryptEx call. Code page 28591 turns the
                // string back into the scrambled bytes, and the restored bytes then decode as
                // UTF-8.
                byte[] encryptedValue = convertToANSI ?
                    Encoding.Default.GetBytes(encrypted) : Encoding.GetEncoding(28591).GetBytes(encrypted);

                encryptedValue = DecryptEx_Private(encryptedValue, key, salt);
                decrypted = convertToANSI ?
                    Encoding.Default.GetString(encryptedValue) : Encoding.UTF8.GetString(encryptedValue);
            }
            catch (Exception ex) { System.Windows.Tracker.Instance.Report(ex); }
            return decrypted;
        }

        public static byte[] DecryptEx(byte[] encrypted, long key, bool salt)
        {
            return DecryptEx_Private(encrypted, key, salt);
        }
        private static byte[] DecryptEx_Private(byte[] encrypted, long key, bool salt)
        {
            byte[] result = new byte[] { };
            try
            {
                long K1 = 11 + key % 233;
                long K2 = 7 + key % 239;
                long K3 = 5 + key % 241;
                long K4 = 3 + key % 251;

                // Works on a copy, so the caller's array is not modified.
                byte[] cleaned = new byte[encrypted.Length];
                Array.Copy(encrypted, cleaned, encrypted.Length);

                int saltIndex1 = -1, saltIndex2 = -1;
                if (cleaned != null)
                {
                    saltIndex1 = cleaned.GetLowerBound(0);
                    saltIndex2 = cleaned.GetUpperBound(0);
                }

                // An empty array has upper bound −1, below lower bound 0, and returns empty.
                if (saltIndex1 == -1 && saltIndex2 == -1 || saltIndex2 < saltIndex1)
                    return result;

                // Undoes EncryptEx's passes in reverse order and in the opposite direction. Each
                // step reads neighbours still in the state the matching pass left them, which
                // inverts that step.
                for (int pos = saltIndex1; pos <= saltIndex2 - 2; pos++)
                    cleaned[pos] = (byte)(cleaned[pos] ^ cleaned[pos + 2] ^ (K4 * cleaned[pos + 1]) % 256);

                for (int pos = saltIndex2; pos >= saltIndex1 + 2; pos--)
                    cleaned[pos] = (byte)(cleaned[pos] ^ cleaned[pos - 2] ^ (K3 * cleaned[pos - 1]) % 256);

                for (int pos = saltIndex1; pos <= saltIndex2 - 1; pos++)
                    cleaned[pos] = (byte)(cleaned[pos] ^ cleaned[pos + 1] ^ (K2 * cleaned[pos + 1]) % 256);

                for (int pos = saltIndex2; pos >= saltIndex1 + 1; pos--)
                    cleaned[pos] = (byte)(cleaned[pos] ^ cleaned[pos - 1] ^ (K1 * cleaned[pos - 1]) % 256);

                if (salt)
                {
                    // With salt, the two leading and two trailing random bytes are dropped.
                    // Exactly four bytes hold only salt and return empty, and fewer than four also
                    // leave the result empty.
                    if (1 + saltIndex2 - saltIndex1 > 4)
                    {
                        Array.Copy(cleaned, saltIndex1 + 2, cleaned, saltIndex1, 1 + saltIndex2 - saltIndex1 - 4);
                        Array.Resize(ref cleaned, cleaned.Length - 4);
                        result = cleaned;
                    }
                    else if (1 + saltIndex2 - saltIndex1 == 4)
                        return result;
                }
                else
                    return cleaned;
            }
            catch (Exception ex) { System.Windows.Tracker.Instance.Report(ex); }
            return result;
        }
    }
}
