/*
 * Defines the saved user settings and persists them as JSON in a per-process folder under the
 * local application data directory. AppSettings holds licence data, hand-conversion options and
 * the overlay and language choices, each field saved under an explicit JSON key. SettingsManager
 * keeps one instance per settings type and reloads the file on every read of Settings, so callers
 * receive a fresh object that must be assigned back to Settings to be saved. Locks keep concurrent
 * reads and writes of the file from overlapping.
 */
using System;
using System.Reflection;
using Common.Hud;
using Newtonsoft.Json;
using Common.HandConverter;
using System.IO;
using System.Diagnostics;
using Common.H2NApi;

namespace Common.App.Settings
{
    [System.Reflection.Obfuscation(Exclude = false, Feature = "+rename;-harden;-ctrl flow;-typescramble")]
    public class AppSettings
    {
        /// <summary>
        /// Builds a new object and copies the nested licence and conversion settings through their
        /// own Copy methods, so changing the copy's nested objects leaves the original untouched.
        /// </summary>
        public virtual AppSettings Copy()
        {
            return new AppSettings()
            {
                convert_settings = convert_settings.Copy(),
                h2n_use_dynamic_hud = h2n_use_dynamic_hud,
                hud_type = hud_type,
                license_settings = license_settings.Copy(),
                output_dir = output_dir,
                ui_language = ui_language
            };
        }
        
        [JsonProperty(PropertyName = "license_settings")]
        public LicenseSettings license_settings = new LicenseSettings();

        [JsonProperty(PropertyName = "convert_settings")]
        public ConvertingSettings convert_settings = new ConvertingSettings();

        /// <summary>
        /// The JSON key differs from the field name; renaming the key would make existing files
        /// load the default folder instead.
        /// </summary>
        [JsonProperty(PropertyName = "converted_hands")]
        public string output_dir = "converted_hands";

        [JsonProperty(PropertyName = "h2n_use_dynamic_hud")]
        public bool h2n_use_dynamic_hud;

        [JsonProperty(PropertyName = "hud_type")]
        public HudTable.HudType hud_type = HudTable.HudType.POKER_STARS;

        [JsonProperty(PropertyName = "ui_language")]
        public string ui_language;

        public class LicenseSettings
        {
            public LicenseSettings Copy()
            {
                return new LicenseSettings()
                {
                    key = key,
                    uid = uid
                };
            }

            [JsonProperty(PropertyName = "key")]
            public string key;

            [JsonProperty(PropertyName = "uid")]
            public string uid;
        }

        public class ConvertingSettings
        {
            public ConvertingSettings Copy()
            {
                return new ConvertingSettings()
                {
                    output_format = output_format,
                    h2n_change_format = h2n_change_format,
                    h2n_output_format = h2n_output_format,
                    nickname_prefix = nickname_prefix,
                    currency_name = currency_name,
                    currency_symbol = currency_symbol,
                    currency_divisor = currency_divisor,
                    convert_plo_to_4cards = convert_plo_to_4cards
                };
            }

            [JsonProperty(PropertyName = "output_format")]
            public Hand.PokerType output_format;

            [JsonProperty(PropertyName = "h2n_change_format")]
            public bool h2n_change_format;

            [JsonProperty(PropertyName = "h2n_output_format")]
            public H2nPokerRooms h2n_output_format = H2nPokerRooms.GGNet;

            [JsonProperty(PropertyName = "nickname_prefix")]
            public string nickname_prefix = "";

            [JsonProperty(PropertyName = "currency_name")]
            public string currency_name = "USD";
            [JsonProperty(PropertyName = "currency_symbol")]
            public string currency_symbol = "$";
            /// <summary>
            /// Left out of the file, so every load starts from 100.
            /// </summary>
            [JsonIgnore]
            public long currency_divisor = 100;

            [JsonProperty(PropertyName = "convert_plo_to_4cards")]
            public bool convert_plo_to_4cards;
        };
    }

    [System.Reflection.Obfuscation(Exclude = false, Feature = "-ref proxy;-harden;-ctrl flow;-typescramble")]
    public class SettingsManager<SettingsType> where SettingsType : AppSettings
    {
        /// <summary>
        /// A static field exists once per closed generic type, so each SettingsType gets its own
        /// instance and its own locks.
        /// </summary>
        private static SettingsManager<SettingsType> _instance = null;
        private SettingsType _settings;
        private string _settings_file_name;
        private static object _instance_lock = new object();
        private static object _file_lock = new object();
        private object settings_lock = new object();

        public static SettingsManager<SettingsType> Instance
        {
            [Obfuscation(Exclude = true)]
            get
            {
                lock (_instance_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new SettingsManager<SettingsType>();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Every read reloads from disk and replaces the cached object, so edits made to an earlier
        /// result are lost unless that object is assigned back through the setter, which writes it
        /// at once.
        /// </summary>
        public SettingsType Settings
        {
            get
            {
                lock (settings_lock)
                {
                    LoadSettings();
                }
                return _settings;
            }
            set
            {
                lock (settings_lock)
                {
                    _settings = value;
                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// Creates the folder named after the process under LocalApplicationData if needed; the
        /// file is named after the settings type, for example AppSettings.json.
        /// </summary>
        private SettingsManager()
        {
            Process process = Process.GetCurrentProcess();
            string settings_dir_location = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), process.ProcessName);
            if (!Directory.Exists(settings_dir_location))
            {
                Directory.CreateDirectory(settings_dir_location);
            }
            _settings_file_name = Path.Combine(settings_dir_location, typeof(SettingsType).Name + ".json");
        }

        /// <summary>
        /// A missing file yields a default instance that is not written until saved. An existing
        /// but empty file sets the settings to null, and malformed JSON lets the JsonConvert
        /// exception escape to the caller.
        /// </summary>
        public void LoadSettings()
        {
            string js_string = null;
            if (File.Exists(_settings_file_name))
            {
                lock (_file_lock)
                {
                    using (StreamReader sr = new StreamReader(_settings_file_name))
                    {
                        js_string = sr.ReadToEnd();
                    }
                }


                if (!string.IsNullOrEmpty(js_string))
                {
                    // Json.NET builds the object through its default constructor, so keys absent
                    // from the file keep their field initialisers.
                    _settings = (SettingsType)JsonConvert.DeserializeObject(js_string, typeof(SettingsType));
                }
                else
                {
                    _settings = null;
                }


            }
            else
            {
                _settings = (SettingsType)Activator.CreateInstance(typeof(SettingsType));
            }
        }

        /// <summary>
        /// Null settings are never written; otherwise the file is overwritten in full, not
        /// appended.
        /// </summary>
        public void SaveSettings()
        {
            if (_settings != null)
            {
                string json_settings = JsonConvert.SerializeObject(_settings);
                lock (_file_lock)
                {
                    using (StreamWriter sr = new StreamWriter(_settings_file_name, false))
                    {
                        sr.Write(json_settings);
                    }
                }
            }
        }
    }
}
