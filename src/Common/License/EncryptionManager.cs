/*
 * Encrypts outgoing text with an AES-128 key made fresh for each instance and wraps that key with
 * a built-in RSA key. The constructor creates a random key and IV, RSA-encrypts the key once, and
 * then sets AES to CBC mode with PKCS7 padding, so both steps are done before EncryptData or
 * DecryptData can be called. EncryptData returns JSON text that carries the wrapped key and the
 * IV-prefixed ciphertext. DecryptData reverses a Base64 value of that second kind with the same
 * AES key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Common.License
{
	public class EncryptionManager
	{
		private string _key_data;
		private string _iv_data;
		private string _crypted_key_data;
		private AesManaged _aes_crypto_provider;
		/// <summary>
		/// Base64 CSP key blob that InitCryptedKey loads with ImportCspBlob and uses only to
		/// encrypt the AES key.
		/// </summary>
		private const string RSA_PUBLIC_BLOB = "BgIAAACkAABSU0ExAAgAAAEAAQDjsfzluPmcFpVmMJx5SOHYh3ULmBLpo5t/bQ60SJ0NaQ6BsuK3vqXSzAPgtX1hVDEtWmenyoxgw/sXCAhB0MjXj1j/r/D24spzwRIOfzvdK86D6OBmdwxt+ZVS9doAWtUbsq4nSThjX2nzW4ukSFZcjkwv0hADlWniXPy9kdPioO1atAAHGrMK2wbpQFZWi0Ceqw1Suf1el0kmtzg3joV2dOqu6d88vzpFqquVVjvgEvPG4AtdDdQga87Jx3YhIsMo6MSv910i93jddSze4iTnVF8shB7ypYey9lhirCz3IC3l3X1+ahAqI+RfI6IR+p4QtiRa3Y7ZvoOYiBrp56a9";

		/// <summary>
		/// Returns 16 random bytes from the system random number generator, a size that fits both
		/// the 128-bit AES key and the 16-byte block used as IV.
		/// </summary>
		public static byte[] CreateAesSecret()
		{
			byte[] random_bytes = new byte[16];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
			{
				random.GetBytes(random_bytes);
			}
			return random_bytes;
		}

		public EncryptionManager()
		{
			// Key and IV are stored as Base64 and must be set before the two Init calls, which
			// both read them.
			_key_data = Convert.ToBase64String(CreateAesSecret());
			_iv_data = Convert.ToBase64String(CreateAesSecret());
			InitCryptedKey();
            InitAes();
		}

		private void InitCryptedKey()
		{
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.ImportCspBlob(Convert.FromBase64String(RSA_PUBLIC_BLOB));
			// false selects PKCS#1 v1.5 padding; the wrapped key is computed once here and reused
			// by every EncryptData call.
			_crypted_key_data = Convert.ToBase64String(rsa.Encrypt(Convert.FromBase64String(_key_data), false));
		}

		private void InitAes()
		{
            _aes_crypto_provider = new AesManaged();
			// KeySize is set before Key, and the 16-byte key matches that size.
			_aes_crypto_provider.KeySize = 128;
			_aes_crypto_provider.Key = Convert.FromBase64String(_key_data);
			_aes_crypto_provider.IV = Convert.FromBase64String(_iv_data);
			_aes_crypto_provider.Mode = CipherMode.CBC;
			_aes_crypto_provider.Padding = PaddingMode.PKCS7;
		}

		public string EncryptData(string data)
		{
			string data_template = "{\"k\":\"";

			MemoryStream decrypted_stream = new MemoryStream();
			byte[] data_bytes = Encoding.UTF8.GetBytes(data);
			decrypted_stream.Write(data_bytes, 0, data_bytes.Length);
			decrypted_stream.Seek(0, SeekOrigin.Begin);

			ICryptoTransform encryptor = _aes_crypto_provider.CreateEncryptor();
			MemoryStream encrypted_stream = new MemoryStream();
			CryptoStream crypto_stream = new CryptoStream(encrypted_stream, encryptor, CryptoStreamMode.Write);
			decrypted_stream.CopyTo(crypto_stream);
			// FlushFinalBlock writes the PKCS7 padding, so the ciphertext is the input rounded up
			// to the next full 16 bytes: 20 UTF-8 bytes give 32, and exactly 16 bytes also give
			// 32.
			crypto_stream.FlushFinalBlock();
			crypto_stream.Close();

			MemoryStream full_encrypted_stream = new MemoryStream();
			byte[] iv_data_bytes = Convert.FromBase64String(_iv_data);
			full_encrypted_stream.Write(iv_data_bytes, 0, iv_data_bytes.Length);

			// MemoryStream.ToArray still works after the crypto stream has closed its underlying
			// stream.
			byte[] data_encrypted_bytes = encrypted_stream.ToArray();
			full_encrypted_stream.Write(data_encrypted_bytes, 0, data_encrypted_bytes.Length);

			// The values are joined into the JSON text without escaping, which works because
			// Base64 contains no quotes or backslashes.
			string result = data_template + _crypted_key_data + "\",\"d\":\"" + Convert.ToBase64String(full_encrypted_stream.ToArray()) + "\"}";

			return result;
		}

		public string DecryptData(string data)
		{
			// Expects Base64 of a 16-byte IV followed by the ciphertext, the same layout as the d
			// value from EncryptData, and decrypts it with this instance's key.
			byte[] data_encrypted = Convert.FromBase64String(data);
			byte[] iv_data = data_encrypted.Take(16).ToArray();
			byte[] data_encrypted_only = data_encrypted.Skip(16).ToArray();

			_aes_crypto_provider.IV = iv_data;
			ICryptoTransform decryptor = _aes_crypto_provider.CreateDecryptor();
			MemoryStream encrypted_stream = new MemoryStream(data_encrypted_only);
			encrypted_stream.Seek(0, SeekOrigin.Begin);
			MemoryStream decrypted_stream = new MemoryStream();
			CryptoStream cr_stream = new CryptoStream(encrypted_stream, decryptor, CryptoStreamMode.Read);
			cr_stream.CopyTo(decrypted_stream);
			cr_stream.Close();
			return Encoding.UTF8.GetString(decrypted_stream.ToArray());
		}
	}
}
