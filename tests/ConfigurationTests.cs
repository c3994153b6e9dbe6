/*
 * Reads application settings through the static AppConfigSettings after adding external setting
 * files written into a temporary folder. xUnit makes a new instance for each test, so each test
 * gets its own folder: the constructor creates it and Dispose deletes it with its contents. The
 * files added stay with AppConfigSettings for the rest of the run, so each test uses keys that no
 * other file defines.
 */
using System;
using System.IO;
using ProFit.Framework.Configuration;
using Xunit;

namespace ProFit.Tests.Configuration
{
    /// <summary>
    /// Application settings read through AppConfigSettings: the program's own configuration first,
    /// then the external setting files in the order they were added.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance gives each test a folder of its own.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ProFitConfiguration_" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string WriteSettings(string name, params (string Key, string Value)[] settings)
        {
            var file = Path.Combine(_folder, name);
            // Keys and values go into the attributes as written, so they must be plain attribute
            // text; with no pairs the appSettings section is empty.
            var entries = string.Concat(Array.ConvertAll(settings, s => $"<add key=\"{s.Key}\" value=\"{s.Value}\" />"));
            File.WriteAllText(file, $"<?xml version=\"1.0\"?><configuration><appSettings>{entries}</appSettings></configuration>");
            return file;
        }

        [Fact]
        public void SettingsOfExternalFilesAreFoundAndTheFirstFileAddedWins()
        {
            // Files added earlier in the run are still consulted, so a fresh key keeps them from
            // answering for it.
            var key = "TestSetting_" + Guid.NewGuid().ToString("N");
            AppConfigSettings.AddExternalSettingFile(WriteSettings("first.config", (key, "12"), (key + "Flag", "yes")));
            AppConfigSettings.AddExternalSettingFile(WriteSettings("second.config", (key, "34"), (key + "Only", "True")));

            // Both files define the key; the first file added, holding 12, answers rather than the
            // second, holding 34.
            Assert.Equal("12", AppConfigSettings.GetAppSettingFromAnywhere(key));
            Assert.Equal(12, AppConfigSettings.GetAppSettingInteger(key));
            Assert.True(AppConfigSettings.GetAppSettingBool(key + "Only", false));
            // A value that is no boolean, like a missing key, gives the caller's default.
            Assert.True(AppConfigSettings.GetAppSettingBool(key + "Flag", true));
            Assert.Null(AppConfigSettings.GetAppSettingBool(key + "Missing"));
            // The value True from the second file is not a number, so the integer read gives null.
            Assert.Null(AppConfigSettings.GetAppSettingInteger(key + "Only"));
        }

        [Fact]
        public void AMalformedSettingFileIsRefusedAndAddsNothing()
        {
            var file = Path.Combine(_folder, "broken.config");
            // The document stops before its closing tags, so it is not well-formed XML.
            File.WriteAllText(file, "<configuration><appSettings><add key=\"BrokenSetting\" value=\"1\" />");

            Assert.ThrowsAny<Exception>(() => AppConfigSettings.AddExternalSettingFile(file));
            // Nothing from the refused file is kept.
            Assert.Null(AppConfigSettings.GetAppSettingFromAnywhere("BrokenSetting"));
        }
    }
}
