/*
 * Switches the WPF interface language at run time by repointing two merged resource dictionaries,
 * one shared and one app-specific, at per-language XAML files. A derived application supplies the
 * app-specific path table and the dictionary that holds it, while the shared table and lookup are
 * provided here. The static string lookups go through Application.Current, so they only work when
 * the running application derives from MultilanguageApp. LanguageItem and LanguagesViewModel carry
 * the language choices and the current selection for binding in a picker, raising change
 * notifications so the bound view refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Interop;

namespace Common.App
{
    /// <summary>
    /// One selectable language for a bound list, holding its icon, display label and language code.
    /// </summary>
    class LanguageItem : INotifyPropertyChanged
    {
        private BitmapImage _image;
        private string _label;
        private string _lang_code;

        public BitmapImage Image
        {
            get { return _image; }
            set
            {
                _image = value;
                OnPropertyChanged();
            }
        }

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnPropertyChanged();
            }
        }
        public string LangCode
        {
            get { return _lang_code; }
            set
            {
                _lang_code = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Comparing with a string matches on LangCode, so an item equals "ru" when its code is
        /// "ru"; any other argument falls back to reference equality.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            if (obj != null && obj.GetType() == typeof(string))
            {
                return ((string)obj == LangCode);
            }
            return base.Equals(obj);
        }
    }

    /// <summary>
    /// Binding source for a language picker; replacing SelectedLanguage raises a change
    /// notification, while Languages is a plain auto-property and raises none when the whole
    /// collection is swapped.
    /// </summary>
    class LanguagesViewModel : INotifyPropertyChanged
    {
        private LanguageItem _selectedLanguage;
        public LanguageItem SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                _selectedLanguage = value;
                OnPropertyChanged();
            }
        }
        public ObservableCollection<LanguageItem> Languages { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }

    public class MultilanguageApp : System.Windows.Application
    {
        protected string _currentUiLanguage;
        private ResourceDictionary _dictCommon;

        /// <summary>
        /// The window icon that the shared windows bind.
        /// </summary>
        public static string IconPathMultilanguage { get; } = "pack://application:,,,/src/Common/App/icons/app_icon.png";

        /// <summary>
        /// Binding source for the shared strings: Items[KEY] gives KEY in the current language.
        /// </summary>
        public static CommonResources CommonResourceLoader { get; } = new CommonResources();

        public class CommonResources
        {
            public ResourceDictionary Items
            {
                get { return (Current as MultilanguageApp).GetCommonLanguageDictionary(); }
            }
        }
        
        /// <summary>
        /// The base returns null, so a derived app must override this with at least an "en" entry;
        /// SetUiLanguage reads ["en"] unconditionally.
        /// </summary>
        protected virtual Dictionary<string, string> AppLanguageResources
        {
            get;
        }

        protected virtual Dictionary<string, string> CommonLanguageResources { get; } = new Dictionary<string, string>()
        {
            { "en", "/src/Common/App/Languages/langpack_common.en.xaml" },
            { "ru", "/src/Common/App/Languages/langpack_common.ru.xaml" },
            { "pt", "/src/Common/App/Languages/langpack_common.pt.xaml" },
        };

        public string UiLanguage
        {
            get 
            {
                return _currentUiLanguage;
            }
            protected set 
            {
                _currentUiLanguage = value;
            }
        }

        /// <summary>
        /// Finds the merged dictionary whose source path contains "langpack_common." and caches it.
        /// When several match, the last one wins; when none match, the search runs again on the
        /// next call.
        /// </summary>
        public ResourceDictionary GetCommonLanguageDictionary()
        {
            if (_dictCommon == null)
            {
                foreach (var dict in this.Resources.MergedDictionaries)
                {
                    if (dict.Source.OriginalString.Contains("langpack_common."))
                    {
                        _dictCommon = dict;
                    }
                }
            }
            return _dictCommon;
        }

        /// <summary>
        /// Derived apps override this to return their own language dictionary; the base returns
        /// null, so the app-specific part of a switch is skipped.
        /// </summary>
        public virtual ResourceDictionary GetAppLanguageDictionary () {
            return null;
        }

        /// <summary>
        /// Returns null when there is no shared dictionary or no such key; it throws if the current
        /// application is not a MultilanguageApp.
        /// </summary>
        public static string GetCommonResourceString(string resourceId)
        {
            return (string)(Application.Current as MultilanguageApp).GetCommonLanguageDictionary()?[resourceId];
        }

        public static string GetAppResourceString(string resourceId)
        {
            return (string)(Application.Current as MultilanguageApp).GetAppLanguageDictionary()?[resourceId];
        }

        /// <summary>
        /// Returns the language actually applied, with unknown codes falling back to "en".
        /// UiLanguage changes only when the app dictionary's source is really replaced, and it then
        /// stores the applied code. For example, asking for "de" while on "ru" loads the English
        /// files, sets UiLanguage to "en" and returns "en".
        /// </summary>
        public string SetUiLanguage(string langStr) 
        {
            if (langStr != UiLanguage)
            {
                string appResourceString = AppLanguageResources["en"];
                string commonResourceString = CommonLanguageResources["en"];
                string result = "en";
                if (AppLanguageResources.ContainsKey(langStr))
                {
                    appResourceString = AppLanguageResources[langStr];
                    result = langStr;
                } 
                ResourceDictionary dict = GetAppLanguageDictionary();
                if (dict != null) 
                {
                    // Skips reloading when the target path already contains the current source, so
                    // asking again for the loaded language does not reparse the XAML.
                    if (!appResourceString.Contains(dict.Source.OriginalString))
                    {
                        dict.Source = new Uri(appResourceString, UriKind.Relative);
                        UiLanguage = result;
                    }
                }
                // The shared table is checked separately, so a code known to the app table but not
                // to this one still gets the English shared strings.
                if (CommonLanguageResources.ContainsKey(langStr))
                {
                    commonResourceString = CommonLanguageResources[langStr];
                    
                }
                ResourceDictionary dictCommon = GetCommonLanguageDictionary();
                if (dictCommon != null)
                {
                    if (!commonResourceString.Contains(dictCommon.Source.OriginalString))
                    {
                        dictCommon.Source = new Uri(commonResourceString, UriKind.Relative);
                    }
                }
                return result;
            }
            return UiLanguage;
        }
    }
}
