/*
 * Encrypts and decrypts ASCII strings with AES-256 in CBC mode, keyed by the SHA-256 hash of a
 * constant string. ENCRYPT packs the ciphertext, a two-byte "::" separator and a fresh
 * 16-character alphanumeric IV into one Base64 string. DECRYPT undoes that layout by fixed
 * offsets, taking the IV from the tail through getIVForDecryption and the ciphertext from the
 * front.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Crypto_MELNETRA
{
	private const string CRYPTO_MELNETRA_KEY = "REPLACE_WITH_ENCRYPTION_KEY";

	private const int AES_KEY_IV_BYTE_SIZE = 32;

	private const int IV_CHAR_SIZE = 16;

	public static string ENCRYPT(string input)
	{
		SHA256 sHA = SHA256.Create();
		byte[] array = sHA.ComputeHash(Encoding.ASCII.GetBytes(CRYPTO_MELNETRA_KEY));
		byte[] randomIV = getRandomIV();
		Aes aes = Aes.Create();
		aes.Mode = CipherMode.CBC;
		byte[] array2 = new byte[32];
		// A SHA-256 digest is exactly 32 bytes, so this copy uses all of it as the AES-256 key.
		Array.Copy(array, 0, array2, 0, 32);
		aes.Key = array2;
		aes.IV = randomIV;
		MemoryStream memoryStream = new MemoryStream();
		ICryptoTransform transform = aes.CreateEncryptor();
		CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
		byte[] bytes = Encoding.ASCII.GetBytes(input);
		byte[] bytes2 = Encoding.ASCII.GetBytes("::");
		cryptoStream.Write(bytes, 0, bytes.Length);
		cryptoStream.FlushFinalBlock();
		byte[] array3 = memoryStream.ToArray();
		// Layout is ciphertext, then "::", then IV. A 5-character input pads to 16 ciphertext
		// bytes, giving 16 + 2 + 16 = 34 bytes and 48 Base64 characters.
		byte[] array4 = new byte[array3.Length + bytes2.Length + randomIV.Length];
		for (int i = 0; i < array3.Length; i++)
		{
			array4[i] = array3[i];
		}
		for (int j = 0; j < bytes2.Length; j++)
		{
			array4[j + array3.Length] = bytes2[j];
		}
		for (int k = 0; k < randomIV.Length; k++)
		{
			array4[k + array3.Length + bytes2.Length] = randomIV[k];
		}
		memoryStream.Close();
		cryptoStream.Close();
		return Convert.ToBase64String(array4, 0, array4.Length);
	}

	public static string DECRYPT(string input)
	{
		SHA256 sHA = SHA256.Create();
		byte[] array = sHA.ComputeHash(Encoding.ASCII.GetBytes(CRYPTO_MELNETRA_KEY));
		// This runs outside the try block, so Base64 or Substring exceptions from it reach the
		// caller instead of being logged.
		byte[] iVForDecryption = getIVForDecryption(input);
		Aes aes = Aes.Create();
		aes.Mode = CipherMode.CBC;
		byte[] array2 = new byte[32];
		Array.Copy(array, 0, array2, 0, 32);
		aes.Key = array2;
		aes.IV = iVForDecryption;
		MemoryStream memoryStream = new MemoryStream();
		ICryptoTransform transform = aes.CreateDecryptor();
		CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
		string result = string.Empty;
		// Errors in here, such as a padding failure from a mismatched key, are logged and leave
		// result as an empty string.
		try
		{
			// Strips the trailing 16 IV bytes and 2 separator bytes; a 34-byte payload leaves 16
			// ciphertext bytes.
			byte[] array3 = new byte[Convert.FromBase64String(input).Length - 16 - 2];
			for (int i = 0; i < Convert.FromBase64String(input).Length - 16 - 2; i++)
			{
				array3[i] = Convert.FromBase64String(input)[i];
			}
			cryptoStream.Write(array3, 0, array3.Length);
			cryptoStream.FlushFinalBlock();
			byte[] array4 = memoryStream.ToArray();
			result = Encoding.ASCII.GetString(array4, 0, array4.Length);
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.Message + ", " + ex.StackTrace);
		}
		finally
		{
			memoryStream.Close();
			cryptoStream.Close();
		}
		return result;
	}

	/// <summary>
	/// Maps each random byte to one of 62 letters and digits by modulo, e.g. 200 % 62 = 14 gives
	/// 'o'. The 16 ASCII bytes match the AES block size.
	/// </summary>
	public static byte[] getRandomIV()
	{
		const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		byte[] randomBytes = new byte[IV_CHAR_SIZE];
		using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
		{
			rng.GetBytes(randomBytes);
		}
		return Encoding.ASCII.GetBytes(new string(randomBytes.Select(b => chars[b % chars.Length]).ToArray()));
	}

	/// <summary>
	/// The IV bytes are ASCII, so they decode as the final 16 characters whatever the ciphertext
	/// before them decodes to.
	/// </summary>
	public static byte[] getIVForDecryption(string input)
	{
		byte[] array = Convert.FromBase64String(input);
		string @string = Encoding.UTF8.GetString(array);
		string s = @string.Substring(@string.Length - 16, 16);
		return Encoding.ASCII.GetBytes(s);
	}
}
