/*
 * Checks this program's licence with the vendor's licence server. checkLicense sends the stored
 * uid and this machine's hardware id through LicenseRequest and reads the decrypted answer, a JSON
 * object: {"status":"ok","days":N,"uid":N} grants the licence, anything else refuses it with its
 * "reason". No answer, an answer that cannot be decrypted or read, and a refusal all return false
 * with ErrorInfo set. Only a granted licence stores the uid in the saved settings and in the
 * registry value "uid" under HKCU\Software\<softName> (which MainWindow reads for its OPEN report),
 * and marks LicenseResultContainer's IsLicenseValid.
 */
using System;
using Common.App.Settings;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Common.License
{
	public class CheckLicense
	{
		private string _soft_name;
		private int _soft_id;

		public string ErrorInfo { private set; get; }

		public int DaysRemaining { private set; get; }

		/// <summary>
		/// The uid sent with the request; a granted licence replaces it with the server's.
		/// </summary>
		public int Uid { private set; get; }

		public CheckLicense(string softName, string softIdText)
		{
			_soft_name = softName;
			_soft_id = Convert.ToInt32(softIdText);
		}

		/// <summary>
		/// The hardware id that LicenseRequest sends for this machine.
		/// </summary>
		public static string getHWIDstr()
		{
			SignatureGenerator signature_generator = new SignatureGenerator();
			return signature_generator.GetHashString(signature_generator.GetLegacyCompatibleInfo());
		}

		public bool checkLicense()
		{
			SettingsManager<AppSettings> settings_manager = SettingsManager<AppSettings>.Instance;
			AppSettings settings = settings_manager.Settings ?? new AppSettings();
			int uid;
			int.TryParse(settings.license_settings.uid, out uid);
			Uid = uid;

			LicenseRequest request = new LicenseRequest(_soft_id, uid);
			JObject answer;
			try
			{
				string response = request.GetCheckLicenseResponse();
				if (string.IsNullOrEmpty(response))
				{
					ErrorInfo = string.Format("{0}: no answer from the licence server ({1})", _soft_name, request.ErrorInfo);
					return false;
				}
				answer = JObject.Parse(response);
			}
			catch (Exception e)
			{
				ErrorInfo = string.Format("{0}: unreadable answer from the licence server ({1})", _soft_name, e.Message);
				return false;
			}

			if ((string)answer["status"] != "ok")
			{
				ErrorInfo = string.Format("{0}: licence refused ({1})", _soft_name, (string)answer["reason"]);
				return false;
			}

			DaysRemaining = (int)answer["days"];
			Uid = (int)answer["uid"];
			settings.license_settings.uid = Uid.ToString();
			settings_manager.Settings = settings;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\" + _soft_name))
			{
				key.SetValue("uid", Uid);
			}
			LicenseResultContainer.Instance.IsLicenseValid.InitializeTrue();
			return true;
		}
	}
}
