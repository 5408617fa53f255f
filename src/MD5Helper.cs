/*
 * Returns the MD5 hash of the text's UTF-8 bytes as 32 lowercase hex digits.
 */
using System.Text;

namespace MD5Helper
{
	public static class MD5
	{
		public static string GetMd5String(string text)
		{
			byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text));
			return System.Convert.ToHexString(hash).ToLowerInvariant();
		}
	}
}
