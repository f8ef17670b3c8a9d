/*
 * Holds the converter's settings in one process-wide instance backed by a text file of key =
 * "value" lines next to the executable. The first read of Instance builds the object. It either
 * parses the existing file over the property defaults or, if there is no file, writes those
 * defaults out as a new one. Callers change properties and then call SaveSettings to persist them;
 * nothing is written automatically after a property changes.
 */
using Common;
using System;
using System.IO;

namespace ClubGGGui
{
	public class ConfigManager
	{
		/// <summary>
		/// Lazy defers construction, and with it the file read or write, until Instance is first
		/// used, and runs that construction only once even across threads.
		/// </summary>
		private static readonly Lazy<ConfigManager> instance = new Lazy<ConfigManager>(() => new ConfigManager());
		private static readonly String configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.cfg");

		public String HeroName { get; set; } = "<auto>";
		public String PlayerNameSuffix { get; set; } = "_ggg";
		public Double StacksCoeff { get; set; } = 1.0;
		public Boolean AddSuffixToHero { get; set; } = true;
		public Int32 TimeZoneShift { get; set; } = 0;
		public String OutputDir { get; set; } = @"C:\HandHistory\HudsEmulator\PokerStars";
		public Boolean DisableHuds { get; set; } = false;
		public OutputFormat OutputFormat { get; set; } = OutputFormat.APT_OUTPUT_POKERSTARS;
		public String PokerInstallDir { get; set; } = @"C:\Program Files (x86)\ClubGG";
		public String UILanguage { get; set; } = "en";

		public Boolean StartUpWebmanual { get; set; } = true;

		public Boolean StartUpTraffic { get; set; } = true;

		public Boolean ResetCredentials { get; set; } = false;

		private ConfigManager()
		{
			LoadOrInitializeSettings();
		}

		public static ConfigManager Instance => instance.Value;

		private void LoadOrInitializeSettings()
		{
			if (File.Exists(configFilePath))
			{
				LoadSettings();
			}
			else
			{
				SaveSettings();  // Save default settings if config file doesn't exist
			}
		}

		/// <summary>
		/// Keys that are absent or unknown leave the property at its default. A repeated key is
		/// applied again, so its last occurrence wins.
		/// </summary>
		private void LoadSettings()
		{
			var lines = File.ReadAllLines(configFilePath);
			foreach (var line in lines)
			{
				if (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith("#")) continue;  // Skip comments and empty lines

				// Splitting into at most two parts keeps any later '=' inside the value, so a line
				// like outputDir = "a=b" still yields a=b.
				var parts = line.Split(new[] { '=' }, 2);
				if (parts.Length != 2) continue;  // Skip lines that don't contain a valid key-value pair

				var key = parts[0].Trim();
				var value = parts[1].Trim().Trim('"');  // Remove surrounding quotes

				switch (key)
				{
					case "heroName": HeroName = value; break;
					case "playerNameSuffix": PlayerNameSuffix = value; break;
					case "stacksCoeff": StacksCoeff = double.TryParse(value, out var coeff) ? coeff : 1.0; break;
					case "timeZoneShift": TimeZoneShift = int.TryParse(value, out var shift) ? shift : 0; break;
					// An unparseable flag becomes false rather than its default, so startUpTraffic
					// = "yes" turns a default-true option off.
					case "addSuffixToHero": AddSuffixToHero = bool.TryParse(value, out var suffix) && suffix; break;
					case "disableHuds": DisableHuds = bool.TryParse(value, out var huds) && huds; break;
					// Enum.TryParse accepts the numeric form that SaveSettings writes as well as a
					// member name; anything else falls back to PokerStars.
					case "outputFormat": OutputFormat = Enum.TryParse(value, out OutputFormat format) ? format : OutputFormat.APT_OUTPUT_POKERSTARS; break;
					case "outputDir": OutputDir = value; break;
					case "pokerInstallDir": PokerInstallDir = value; break;
					case "uiLanguage": UILanguage = value; break;
					case "startUpWebmanual": StartUpWebmanual = bool.TryParse(value, out var s1) && s1; break;
					case "startUpTraffic": StartUpTraffic = bool.TryParse(value, out var s2) && s2; break;
					case "reset_credentials": ResetCredentials = bool.TryParse(value, out var rc) && rc; break;
				}
			}
		}

		/// <summary>
		/// Rewrites the whole file from the current property values, dropping any comments or
		/// unknown keys the file had. Every value is wrapped in quotes, which LoadSettings strips
		/// again.
		/// </summary>
		public void SaveSettings()
		{
			var lines = new[]
			{
				$"heroName = \"{HeroName}\"",
				$"playerNameSuffix = \"{PlayerNameSuffix}\"",
				$"stacksCoeff = \"{StacksCoeff}\"",
				$"timeZoneShift = \"{TimeZoneShift}\"",
				$"addSuffixToHero = \"{AddSuffixToHero.ToString().ToLower()}\"",
				$"disableHuds = \"{DisableHuds.ToString().ToLower()}\"",
				$"outputFormat = \"{(int)OutputFormat}\"",
				$"outputDir = \"{OutputDir}\"",
				$"pokerInstallDir = \"{PokerInstallDir}\"",
				$"uiLanguage = \"{UILanguage}\"",
				$"startUpWebmanual = \"{StartUpWebmanual.ToString().ToLower()}\"",
				$"startUpTraffic = \"{StartUpTraffic.ToString().ToLower()}\"",
				$"reset_credentials = \"{ResetCredentials.ToString().ToLower()}\""
			};

			File.WriteAllLines(configFilePath, lines);
		}
	}
}
