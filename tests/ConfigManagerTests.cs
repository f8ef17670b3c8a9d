/*
 * Checks that ConfigManager reads and writes config.cfg in the program's base directory. Each test
 * starts and ends with no file. Every call to NextStart builds a fresh instance through the
 * non-public constructor, so the new instance loads whatever the previous one saved. One test
 * follows a first start that writes defaults through to a save and reload. The other feeds a
 * hand-written file to check how lines are parsed.
 */
using System;
using System.IO;
using ClubGGGui;
using Common;
using Xunit;

namespace ClubGGConverter.Tests
{
    public class ConfigManagerTests : IDisposable
    {
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.cfg");

        public ConfigManagerTests()
        {
            // Removing the file first means the first NextStart in a test behaves like a first
            // start of the program.
            File.Delete(ConfigPath);
        }

        public void Dispose()
        {
            File.Delete(ConfigPath);
        }

        /// <summary>
        /// Each instance is what the next start of the program reads.
        /// </summary>
        private static ConfigManager NextStart()
        {
            return (ConfigManager)Activator.CreateInstance(typeof(ConfigManager), nonPublic: true);
        }

        [Fact]
        public void FirstStartWritesDefaultsAndSavedValuesReachTheNextStart()
        {
            ConfigManager first = NextStart();
            // The defaults are written when the instance is built, before any property is set.
            Assert.Contains("outputFormat = \"0\"", File.ReadAllLines(ConfigPath));
            Assert.Contains("startUpTraffic = \"true\"", File.ReadAllLines(ConfigPath));

            first.HeroName = "hero";
            first.StacksCoeff = 2.5;
            first.TimeZoneShift = -90;
            first.DisableHuds = true;
            first.StartUpWebmanual = false;
            first.OutputFormat = OutputFormat.APT_OUTPUT_OHH;
            first.UILanguage = "ru";
            // Nothing reaches the file until SaveSettings, so the values below are only visible to
            // the next instance because of this call.
            first.SaveSettings();

            ConfigManager next = NextStart();
            Assert.Equal("hero", next.HeroName);
            Assert.Equal(2.5, next.StacksCoeff);
            Assert.Equal(-90, next.TimeZoneShift);
            Assert.True(next.DisableHuds);
            Assert.False(next.StartUpWebmanual);
            Assert.Equal(OutputFormat.APT_OUTPUT_OHH, next.OutputFormat);
            Assert.Equal("ru", next.UILanguage);
        }

        [Fact]
        public void LoadSkipsCommentsAndUnknownKeysKeepsEqualsSignsAndFallsBackOnBadValues()
        {
            File.WriteAllLines(ConfigPath, new[]
            {
                "# heroName = \"commented\"",
                "",
                "no pair here",
                "favouriteColour = \"green\"",
                "outputDir = \"C:\\out=1\"",
                "stacksCoeff = \"lots\"",
                "timeZoneShift = \"1.5\"",
                "startUpTraffic = \"yes\"",
                "outputFormat = \"Winamax\"",
                "playerNameSuffix = \"_a\"",
                "playerNameSuffix = \"_b\""
            });

            ConfigManager config = NextStart();

            // The commented heroName line is ignored, so the default "<auto>" is kept.
            Assert.Equal("<auto>", config.HeroName);
            // Only the first equals sign splits key from value, so "C:\out=1" stays whole.
            Assert.Equal("C:\\out=1", config.OutputDir);
            Assert.Equal(1.0, config.StacksCoeff);
            Assert.Equal(0, config.TimeZoneShift);
            // "yes" is read as false, not as the written default of true.
            Assert.False(config.StartUpTraffic);
            Assert.Equal(OutputFormat.APT_OUTPUT_POKERSTARS, config.OutputFormat);
            // When a key appears twice, the later line wins.
            Assert.Equal("_b", config.PlayerNameSuffix);
        }
    }
}
