using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The encoding of the payloads the game exchanges with its server (the "e" fields) and of its
/// saved files: AES-CBC over UTF-8 text, written as Base64. The key and IV are a setting
/// (GAME_CIPHER_KEY, 32 characters, and GAME_CIPHER_IV, 16 characters) shared with the server.
/// A text that does not decode gives null.
/// </summary>
public static class ThreadSave
{
	public static string _key = Environment.GetEnvironmentVariable("GAME_CIPHER_KEY") ?? "game-client-payload-cipher-key-0";
	public static string _iv = Environment.GetEnvironmentVariable("GAME_CIPHER_IV") ?? "game-client-iv-0";

	static Aes Create(string key, string iv)
	{
		Aes aes = Aes.Create();
		aes.Key = Encoding.UTF8.GetBytes(key ?? _key);
		aes.IV = Encoding.UTF8.GetBytes(iv ?? _iv);
		return aes;
	}

	public static string SetValue(string text, string key = null, string iv = null)
	{
		using (Aes aes = Create(key, iv))
		{
			byte[] plain = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
		}
	}

	public static string GetValue(string text, string key = null, string iv = null)
	{
		if (string.IsNullOrEmpty(text))
			return null;
		try
		{
			using (Aes aes = Create(key, iv))
			{
				byte[] data = Convert.FromBase64String(text);
				return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
			}
		}
		catch (FormatException)
		{
			return null;
		}
		catch (CryptographicException)
		{
			return null;
		}
	}
}
