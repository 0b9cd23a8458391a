using System.Security.Cryptography;
using System.Text;

/// <summary>
/// SHA-1 checksums as lowercase hex.
/// </summary>
public static class SHA1Util
{
	/// <summary>
	/// SHA-1 of the UTF-8 bytes of s, as 40 lowercase hex digits.
	/// </summary>
	public static string SHA1HashStringForUTF8String(string s) {
		byte[] hash;
		using (SHA1 sha1 = SHA1.Create()) {
			hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(s));
		}
		StringBuilder hex = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash) {
			hex.Append(b.ToString("x2"));
		}
		return hex.ToString();
	}
}
