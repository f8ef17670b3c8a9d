/*
 * Builds the hardware id sent with licence requests: a description of this machine's hardware,
 * hashed so the server receives a fixed-length id instead of the details.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Common.Utils;

namespace Common.License
{
	public class SignatureGenerator
	{
		public string GetLegacyCompatibleInfo()
		{
			return Diagnostics.PCInfo;
		}

		/// <summary>
		/// Upper-case hex of the SHA-256 of the UTF-8 text: 64 characters.
		/// </summary>
		public string GetHashString(string data)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(data)));
			}
		}
	}
}
