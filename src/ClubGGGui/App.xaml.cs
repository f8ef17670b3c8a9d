/*
 * Starts the WPF application in one of two modes chosen from the command line: a launcher that
 * opens the poker client and exits, or the converter with its main window. In converter mode it
 * first offers to kill other running converter instances. It then applies the saved UI language,
 * refreshes the client install path and builds the main window's view model with the language
 * list. Language changes made in that window flow back through a property-changed handler, which
 * applies the new language and stores it in ConfigManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Common;
using Common.App;
using ClubGG.App;
using System.Windows.Controls;
using System.Windows.Shell;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Web.WebView2.Core;
using System.Diagnostics.Eventing.Reader;

namespace ClubGGGui
{
	/// <summary>
	/// Логика взаимодействия для App.xaml
	/// </summary>
	public partial class App : Common.App.MultilanguageApp
	{
		public const string APP_PUBLIC_NAME = "RaldaDorClubGGConverter";

		private MainWindow _wndMain;

		public new int Run()
		{
			return base.Run();
		}
		/// <summary>
		/// Maps each supported language code to this app's string resources;
		/// CommonLanguageResources does the same for the strings kept under Common.
		/// </summary>
		override protected Dictionary<String, String> AppLanguageResources { get; } = new Dictionary<String, String>()
		{
			{ "en", "Languages/langpack_clubgg.en.xaml" },
			{ "ru", "Languages/langpack_clubgg.ru.xaml" },
			{ "pt", "Languages/langpack_clubgg.pt.xaml" }
		};
		override protected Dictionary<String, String> CommonLanguageResources { get; } = new Dictionary<String, String>()
		{
			{ "en", "../Common/App/Languages/langpack_common.en.xaml" },
			{ "ru", "../Common/App/Languages/langpack_common.ru.xaml" },
			{ "pt", "../Common/App/Languages/langpack_common.pt.xaml" }
		};

		/// <summary>
		/// Reacts only to SelectedLanguage changes. The code returned by SetUiLanguage is what gets
		/// stored, and the file is written only when that code differs from the saved one, so
		/// reselecting the current language causes no write.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = false, Feature = "-rename;-anti tamper;-ctrl flow;-harden;-constants;")]
		private void LangViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// load another strings
			if (e.PropertyName == "SelectedLanguage")
			{
				var langModel = sender as Common.App.LanguagesViewModel;
				String validLangCode = SetUiLanguage(langModel.SelectedLanguage.LangCode);
				// save config
				if (ConfigManager.Instance.UILanguage != validLangCode) {
					ConfigManager.Instance.UILanguage = validLangCode;
					ConfigManager.Instance.SaveSettings();
				}
			}
		}

		private static readonly int MODE_LAUNCHER = 0;
		private static readonly int MODE_CONVERTER = 1;
		/// <summary>
		/// Defaults to converter mode; only a launch switch in the arguments changes it.
		/// </summary>
		private int _workingMode = MODE_CONVERTER;
		private String _clubgg_path = "";

		/// <summary>
		/// With a path, runs ClubGG.exe from that folder, passing this process's id first and a
		/// 540x960 windowed size; with an empty path nothing is started. Either way the app then
		/// shuts down with exit code 0.
		/// </summary>
		private void StartAppAsLauncher()
		{
			if (!String.IsNullOrEmpty(_clubgg_path))
			{
				Int32 selfPid = System.Diagnostics.Process.GetCurrentProcess().Id;
				Process clubProc = new System.Diagnostics.Process();
				clubProc.StartInfo = new System.Diagnostics.ProcessStartInfo(_clubgg_path + "\\ClubGG.exe", String.Format("{0} -screen-width 540 -screen-height 960 -screen-fullscreen 0", selfPid));
				clubProc.StartInfo.WorkingDirectory = _clubgg_path;
				clubProc.Start();
			}
			Application.Current.Shutdown(0);
		}

		public override ResourceDictionary GetAppLanguageDictionary()
		{
			ResourceDictionary result = null;
			foreach (ResourceDictionary resDict in Resources.MergedDictionaries)
			{
				// There is no break, so if several merged dictionaries match, the last one is
				// returned; null means none matched.
				if (resDict.Source.OriginalString.Contains("langpack_clubgg.")) result = resDict;
			}

			return result;
		}

		void InitLanguage()
		{
			// init lang
			string langCode = ConfigManager.Instance.UILanguage;
			String validLangCode = SetUiLanguage(langCode);

			// save config
			if (langCode != validLangCode)
			{
				ConfigManager.Instance.UILanguage = validLangCode;
				ConfigManager.Instance.SaveSettings();
			}
		}

		private void StartAppAsConverter()
		{
			var otherConverters = Common.Utils.ProcessUtils.GetSameProcessInstances();
			// Answering Yes kills every other instance and continues; No exits this process with
			// code 1 before any window is created.
			if (otherConverters.Count > 0)
			{
				String message = "Multiple running instances of converter detected:\n";
				foreach (var a in otherConverters)
				{ message += String.Format("  [{0}]: {1}\n",a.Id,a.ProcessName); }
				message += "Do you want to terminate?";
				if (MessageBox.Show(message,"Multi-run",MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					foreach (var a in otherConverters)
					{
						a.Kill();
					}
				} else
				{
					Environment.Exit(1);
				}
			}

			InitLanguage();
			RoomDetector.UpdateClubggInstallPath();
			// show base app window
			_wndMain = new MainWindow();
			_wndMain.DataContext = new ModuleBasicStateViewModel();
			var appModel = _wndMain.DataContext as ModuleBasicStateViewModel;
			BitmapImage imgFlagUs = new System.Windows.Media.Imaging.BitmapImage();
			imgFlagUs.BeginInit();
			imgFlagUs.UriSource = new System.Uri("/src/Common/App/icons/icons8-usa-48.png", System.UriKind.Relative);
			imgFlagUs.EndInit();
			BitmapImage imgFlagPt = new System.Windows.Media.Imaging.BitmapImage();
			imgFlagPt.BeginInit();
			imgFlagPt.UriSource = new System.Uri("/src/Common/App/icons/icons8-brazil-48.png", System.UriKind.Relative);
			imgFlagPt.EndInit();
			BitmapImage imgFlagRu = new System.Windows.Media.Imaging.BitmapImage();
			imgFlagRu.BeginInit();
			imgFlagRu.UriSource = new System.Uri("/src/Common/App/icons/icons8-russian-federation-48.png", System.UriKind.Relative);
			imgFlagRu.EndInit();

			appModel.Languages = new ObservableCollection<LanguageItem>() {
				new LanguageItem() { Image = imgFlagUs, Label = "English", LangCode= "en" },
				new LanguageItem() { Image = imgFlagPt, Label = "Portuguese", LangCode= "pt" },
				new LanguageItem() { Image = imgFlagRu, Label = "Russian", LangCode= "ru" }
			};
			// The handler is attached before the initial selection below, so any change
			// notification raised by that assignment reaches it too.
			appModel.PropertyChanged += LangViewModel_PropertyChanged;
			// The selection is set only when an item equals the current UI language; otherwise the
			// view model keeps its own default.
			LanguageItem selectedLang = Array.Find(appModel.Languages.ToArray(), item => item.Equals(_currentUiLanguage));
			if (selectedLang != null) appModel.SelectedLanguage = selectedLang;

			_wndMain.Show();
		}

		/// <summary>
		/// Example: the arguments --launch --path X select launcher mode with _clubgg_path set to
		/// X. The argument after --path is always taken as the path, and a trailing --path leaves
		/// the path empty.
		/// </summary>
		private void InitWorkingMode(String[] args)
		{
			Boolean isPath = false;
			foreach (String opt in args)
			{
				if (opt == "-launch" || opt == "--launch") _workingMode = MODE_LAUNCHER;
				if (opt == "--path") isPath = true;
				else if (isPath) { _clubgg_path = opt; isPath = false; }
			}
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			Logger.SetLogLevel(Logger.LogLevel.WARNING);
			InitWorkingMode(e.Args);
			// The mode is fixed before these checks, so exactly one branch runs.
			if (_workingMode == MODE_CONVERTER) StartAppAsConverter();
			if (_workingMode == MODE_LAUNCHER) StartAppAsLauncher();
		}
	}
}
