/*
 * Computes the SHA-1 hash of a byte array as uppercase hexadecimal without separators, 40
 * characters for the 20-byte digest; null input or a hashing exception returns null.
 */
using System;
using System.Security.Cryptography;

namespace GalvoMex.ExtensionMethods
{
	public static class ByteExtensionMethods
	{
		public static string GetSHA1HashValue(this byte[] original)
		{
			string result = null;
			if (original != null)
				try
				{
					byte[] hashed;
					using (var shaM = new SHA1CryptoServiceProvider())
					{
						hashed = shaM.ComputeHash(original);
					}
					result = BitConverter.ToString(hashed).Replace("-", String.Empty);
				}
				catch (Exception er)
				{
					ExceptionHandler.HandleException(er);
				}
			return result;
		}
	}
}
