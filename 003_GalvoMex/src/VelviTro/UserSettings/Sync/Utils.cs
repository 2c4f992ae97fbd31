/*
 * Computes a file's SHA-1 digest by streaming its contents and returns it as an uppercase
 * hexadecimal string.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace VelviTro.UserSettings.Sync
{
    public static class Utils
    {
        public static string ComputeHash(string filename)
        {
            string hash = string.Empty;

            using (var sha = new SHA1CryptoServiceProvider())
            using (var stream = File.OpenRead(filename))
            {
                var bytes = sha.ComputeHash(stream);
                var builder = new StringBuilder();

                // Each byte becomes two uppercase hex digits via X2, so the 20-byte SHA-1 digest
                // gives a 40-character string.
                for (var byteIndex = 0; byteIndex < bytes.Length; ++byteIndex)
                    builder.Append(bytes[byteIndex].ToString("X2"));
                hash = builder.ToString();
            }
            return hash;
        }
    }
}
