/*
 * Sends one license check to the server and returns its decrypted answer. A value from
 * SignatureGenerator, passed through its GetHashString, fills the hwid field of a JSON body along
 * with the software id and uid. EncryptionManager encrypts the body before it is posted. The
 * answer is read whole and decrypted by the same EncryptionManager instance, because only that
 * instance holds its random AES key. A failure leaves its message in ErrorInfo and returns an
 * empty string, or null for errors other than WebException.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Common.License
{
	public class LicenseRequest
	{
		private EncryptionManager _encryption_manager;

		private SignatureGenerator _signature_generator;

		private int _software_id;

		private int _uid;

		/// <summary>
		/// Anonymous object read through dynamic; post_template doubles its braces so string.Format
		/// keeps literal ones, and soft 3 with uid 7 gives
		/// {"type":"license_request","soft":3,"uid":7, "hwid":"..."}.
		/// </summary>
		private dynamic _request_url = new
		{
			scheme = "http",
			host = "license-server.example",
			path = "/actions.php",
			query_params = "mode=check3",
			post_template = "{{\"type\":\"license_request\",\"soft\":{0},\"uid\":{1}, \"hwid\":\"{2}\"}}"
		};

		/// <summary>
		/// Message of the last caught exception, which a later successful call does not clear.
		/// </summary>
		public string ErrorInfo { private set; get; }

		public LicenseRequest(int software_id, int uid)
		{
			_software_id = software_id;
			_uid = uid;
			_encryption_manager = new EncryptionManager();
			_signature_generator = new SignatureGenerator();
		}

		public string GetCheckLicenseResponse()
		{
			string result = "";

			string signature = _signature_generator.GetLegacyCompatibleInfo();
			signature = _signature_generator.GetHashString(signature);

			HttpWebRequest request_to_server = (HttpWebRequest)WebRequest.Create(string.Format("{0}://{1}{2}?{3}", 
				_request_url.scheme, _request_url.host, _request_url.path, _request_url.query_params));

			request_to_server.Method = "POST";

			Stream request_stream = null;
			try
			{
				request_stream = request_to_server.GetRequestStream();
			}
			catch (Exception e)
			{
				ErrorInfo = e.Message;
				return result;
			}
			var post_to_server = string.Format((string)_request_url.post_template, _software_id, _uid, signature);

			string encrypted_to_server = _encryption_manager.EncryptData(post_to_server);
			byte[] posted_data = Encoding.UTF8.GetBytes(encrypted_to_server);
			request_stream.Write(posted_data, 0, posted_data.Length);

			try
			{
				HttpWebResponse from_server = (HttpWebResponse)request_to_server.GetResponse();
				Stream from_server_stream = from_server.GetResponseStream();
				string content_length_header = from_server.Headers.Get("Content-Length");
				if (!string.IsNullOrEmpty(content_length_header))
				{
					int content_length = Convert.ToInt32(content_length_header);
					byte[] response = new byte[content_length];
					var bytes_recievied = 0;
					// Loops until the declared number of bytes has arrived, because a single Read
					// may return fewer.
					while (bytes_recievied < content_length)
					{
						bytes_recievied += from_server_stream.Read(response, bytes_recievied, content_length - bytes_recievied);
					}
					result = Encoding.UTF8.GetString(response);
				}
				else
				{
					int from_server_bytes_recv = 0;
					StringBuilder response_builder = new StringBuilder();
					do
					{
						int BYTE_SIZE = 2048;
						byte[] response = new byte[BYTE_SIZE];
						// Without Content-Length, chunks of up to 2048 bytes are appended until
						// Read returns 0 at the end of the stream.
						from_server_bytes_recv = from_server_stream.Read(response, 0, BYTE_SIZE);
						response_builder.Append(Encoding.UTF8.GetString(response, 0, from_server_bytes_recv));
					} while (from_server_bytes_recv > 0);
					result = response_builder.ToString();
				}
			}
			catch (System.Net.WebException e)
			{
				ErrorInfo = e.Message;
				return result;
			}
			catch (Exception e)
			{
				ErrorInfo = e.Message;
				// Errors other than WebException return null instead of an empty string, which
				// lets callers tell the two cases apart.
				return null;
			}
			// Runs outside the try, so an answer that isn't valid Base64 or doesn't decrypt throws
			// to the caller instead of setting ErrorInfo.
			result = _encryption_manager.DecryptData(result);

			return result;
		}
	}
}
