/*
 * Encrypts a string under a key derived from a password, and reverses it. Encrypt draws a fresh
 * random salt, derives a 256-bit key over it with PBKDF2-SHA256, lets AES pick a random IV, and
 * writes salt, then IV, then the UTF-8 ciphertext. Decrypt reads that layout back, derives the key
 * again from the stored salt and decrypts the remainder. Both sides depend on SaltSize, Iterations
 * and the 32-byte key length, so changing any of them leaves earlier output undecryptable.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Password-based AES encryption of the saved data. The output is Base64 of salt, IV and
/// ciphertext; a wrong password or damaged text makes Decrypt throw.
/// </summary>
public static class StringCipher {
	private const int SaltSize = 16;
	private const int Iterations = 10000;

	public static string Encrypt(string plainText, string password) {
		byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
		using (Aes aes = Aes.Create()) {
			aes.Key = DeriveKey(password, salt);
			aes.GenerateIV();
			using (MemoryStream output = new MemoryStream()) {
				output.Write(salt, 0, salt.Length);
				output.Write(aes.IV, 0, aes.IV.Length);
				using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
					byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
					crypto.Write(plainBytes, 0, plainBytes.Length);
				}
				// The using block above has closed the CryptoStream, which flushes its final
				// padded block into output; reading output before that would drop the last block.
				return Convert.ToBase64String(output.ToArray());
			}
		}
	}

	public static string Decrypt(string cipherText, string password) {
		byte[] all = Convert.FromBase64String(cipherText);
		using (Aes aes = Aes.Create()) {
			byte[] salt = new byte[SaltSize];
			// BlockSize is in bits, so AES's 128 gives a 16-byte IV and the ciphertext starts at
			// byte 16 + 16 = 32; input shorter than that makes Array.Copy throw.
			byte[] iv = new byte[aes.BlockSize / 8];
			Array.Copy(all, 0, salt, 0, SaltSize);
			Array.Copy(all, SaltSize, iv, 0, iv.Length);
			aes.Key = DeriveKey(password, salt);
			aes.IV = iv;
			int offset = SaltSize + iv.Length;
			using (ICryptoTransform decryptor = aes.CreateDecryptor()) {
				byte[] plainBytes = decryptor.TransformFinalBlock(all, offset, all.Length - offset);
				return Encoding.UTF8.GetString(plainBytes);
			}
		}
	}

	private static byte[] DeriveKey(string password, byte[] salt) {
		return Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
	}
}
