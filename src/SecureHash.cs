using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Keyed hashes for the login keys sent to the server.
/// </summary>
public static class SecureHash
{
	/// <summary>
	/// The HMAC-SHA256 of data under key, as lowercase hex.
	/// </summary>
	public static string sha256(string data, string key)
	{
		using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
		{
			StringBuilder hex = new StringBuilder();
			foreach (byte b in hmac.ComputeHash(Encoding.UTF8.GetBytes(data)))
				hex.Append(b.ToString("x2"));
			return hex.ToString();
		}
	}
}
