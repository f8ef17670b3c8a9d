/*
 * Checks that the SettingsManager singleton reads and writes AppSettings.json, which sits in a
 * folder named after the current process under local application data. Each test starts without
 * the file and removes the folder afterwards if it is empty. Reading before any write gives
 * defaults without creating the file, while assigning Settings writes it and a later read builds a
 * new object from disk. AppSettings.Copy is checked to copy the nested license and convert
 * settings rather than share them.
 */
using System;
using System.Diagnostics;
using System.IO;
using Common.App.Settings;
using Common.H2NApi;
using Xunit;

namespace ClubGGConverter.Tests
{
    /// <summary>
    /// Joins the non-parallel collection because SettingsManager&lt;AppSettings&gt;.Instance is
    /// shared by all tests.
    /// </summary>
    [Collection("Loopback")]
    public class SettingsManagerTests : IDisposable
    {
        private static readonly string SettingsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Process.GetCurrentProcess().ProcessName);
        private static readonly string SettingsPath = Path.Combine(SettingsDir, "AppSettings.json");

        private readonly SettingsManager<AppSettings> _manager = SettingsManager<AppSettings>.Instance;

        public SettingsManagerTests()
        {
            // The folder must exist before the manager writes the file, and deleting the file
            // makes every test start from defaults.
            Directory.CreateDirectory(SettingsDir);
            File.Delete(SettingsPath);
        }

        public void Dispose()
        {
            File.Delete(SettingsPath);
            // Only an empty folder is removed, so other files in it are left untouched.
            if (Directory.GetFileSystemEntries(SettingsDir).Length == 0)
                Directory.Delete(SettingsDir);
        }

        [Fact]
        public void AssignedSettingsAreWrittenAndReadBack()
        {
            AppSettings settings = _manager.Settings;
            Assert.Equal("converted_hands", settings.output_dir);
            Assert.False(File.Exists(SettingsPath));

            settings.output_dir = "out";
            settings.h2n_use_dynamic_hud = true;
            settings.license_settings.uid = "42";
            settings.convert_settings.currency_name = "EUR";
            settings.convert_settings.h2n_output_format = H2nPokerRooms.GGNet;
            _manager.Settings = settings;

            AppSettings read = _manager.Settings;
            // A different instance on reading shows the values came back from the file, not from a
            // cached object.
            Assert.NotSame(settings, read);
            Assert.Equal("out", read.output_dir);
            Assert.True(read.h2n_use_dynamic_hud);
            Assert.Equal("42", read.license_settings.uid);
            Assert.Equal("EUR", read.convert_settings.currency_name);
        }

        [Fact]
        public void EmptyFileGivesNull()
        {
            File.WriteAllText(SettingsPath, "");
            // An empty file reads as null rather than as defaults.
            Assert.Null(_manager.Settings);
        }

        [Fact]
        public void CopyCarriesEveryChoiceAndLeavesTheOriginalsNestedSettingsAlone()
        {
            AppSettings original = new AppSettings();
            original.license_settings.uid = "1";
            original.ui_language = "ru";
            original.convert_settings.convert_plo_to_4cards = true;

            AppSettings copy = original.Copy();
            Assert.Equal("ru", copy.ui_language);
            Assert.True(copy.convert_settings.convert_plo_to_4cards);
            // Changing the copy's nested objects must leave the original as it was: uid stays "1"
            // and currency_name keeps its default "USD".
            copy.license_settings.uid = "2";
            copy.convert_settings.currency_name = "GBP";

            Assert.Equal("1", original.license_settings.uid);
            Assert.Equal("USD", original.convert_settings.currency_name);
        }
    }
}
