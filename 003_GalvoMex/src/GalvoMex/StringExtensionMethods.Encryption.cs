using System;
using System.Security.Cryptography;
using System.Text;

namespace GalvoMex
{
	public static partial class StringExtensionMethods
	{
		private const int SALT_SIZE = 16;
		private const int KEY_ITERATIONS = 1000;

		/// <summary>
		/// AES-256 with a key derived from the password and a random salt; the result is Base64 of salt, IV and
		/// cipher text, so the same text encrypts differently each time.
		/// </summary>
		private static string Encrypt_Private(string original, string password)
		{
			byte[] salt = new byte[SALT_SIZE];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(salt);
			}

			using (Aes aes = CreateAes(password, salt))
			{
				aes.GenerateIV();
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					byte[] plain = Encoding.UTF8.GetBytes(original);
					byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
					byte[] result = new byte[SALT_SIZE + aes.IV.Length + cipher.Length];
					Buffer.BlockCopy(salt, 0, result, 0, SALT_SIZE);
					Buffer.BlockCopy(aes.IV, 0, result, SALT_SIZE, aes.IV.Length);
					Buffer.BlockCopy(cipher, 0, result, SALT_SIZE + aes.IV.Length, cipher.Length);
					return Convert.ToBase64String(result);
				}
			}
		}

		/// <summary>
		/// Reverses <see cref="Encrypt_Private"/>. A wrong password or damaged text mostly fails the padding check with a
		/// CryptographicException; otherwise it gives garbled text.
		/// </summary>
		private static string Decrypt_Private(string original, string password)
		{
			byte[] data = Convert.FromBase64String(original);
			byte[] salt = new byte[SALT_SIZE];
			Buffer.BlockCopy(data, 0, salt, 0, SALT_SIZE);

			using (Aes aes = CreateAes(password, salt))
			{
				byte[] iv = new byte[aes.BlockSize / 8];
				Buffer.BlockCopy(data, SALT_SIZE, iv, 0, iv.Length);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					int offset = SALT_SIZE + iv.Length;
					return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, offset, data.Length - offset));
				}
			}
		}

		private static Aes CreateAes(string password, byte[] salt)
		{
			Aes aes = Aes.Create();
			using (var keyDerivation = new Rfc2898DeriveBytes(password, salt, KEY_ITERATIONS))
			{
				aes.Key = keyDerivation.GetBytes(32);
			}
			return aes;
		}
	}
}
