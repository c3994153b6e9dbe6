/*
 * Checks that the cloud feature availability provider follows the remote cloud programming
 * preference. The preference is off from the preferences file at start and on after the general
 * tab sets it and the pending updates are committed, with one change event raised only after the
 * commit. The test writes a locale file and a default preferences file under a temporary root. It
 * then installs a manager that reads them into the static field of UserPreferencesManagerProxy by
 * reflection, and Dispose puts the earlier manager back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using ProFit.Application.Main.Cloud;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;
using ProFit.Tests.OfficeSystem;
using Xunit;

namespace ProFit.Tests.Cloud
{
    /// <summary>
    /// The cloud feature availability the application builds at start: remote care follows the
    /// preference that the configuration tab commits while the program runs.
    /// </summary>
    [Collection("OfficeSystems")]
    public class CloudFeatureAvailabilityTests : IDisposable
    {
        private static readonly FieldInfo SharedManager = typeof(UserPreferencesManagerProxy).GetField("_manager", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Read when the test instance is made, so Dispose can restore the process-wide manager
        /// that other tests use.
        /// </summary>
        private readonly object _manager = SharedManager.GetValue(null);
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ProFitCloud_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Disposed together with the test, before the temporary root is deleted.
        /// </summary>
        private readonly OfficeSystemSingletons _singletons = new OfficeSystemSingletons();

        public void Dispose()
        {
            SharedManager.SetValue(null, _manager);
            _singletons.Dispose();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void CommittingTheRemoteProgrammingPreferenceRaisesTheEnabledChange()
        {
            // The folder name matches Services.Manufacturer, and both preference files are written
            // under it.
            Directory.CreateDirectory(Path.Combine(_root, "Zenrovio"));
            File.WriteAllText(Path.Combine(_root, "Zenrovio", TargetAudienceLocalePreferences.FileName), @"<TargetAudienceLocale default='Default'>
  <TargetAudience name='Default' description='Default' catalogId='1' defaultLocale='en'><Locale name='en' description='English' /></TargetAudience>
</TargetAudienceLocale>");
            // The default preferences start with RemoteCloudProgramming set to False, which the
            // provider has to report before the change.
            File.WriteAllText(Path.Combine(_root, "Zenrovio" + @"\ProFit_Default.xml"), @"<PFSNETUserPreferences version='10900'>
  <General>
    <Region id='4' version='100' value='' /><Country id='5' version='100' value='' />
    <TargetAudience id='6' version='100' value='Default' /><Locale id='7' version='100' value='en' />
    <RemoteCloudProgramming id='23' version='100' value='False' />
  </General>
</PFSNETUserPreferences>");
            var manager = new UserPreferencesManager(new Services(_root));
            // Placed in the proxy's static field so that the provider and the tab facade, both
            // made after this, use this manager.
            SharedManager.SetValue(null, manager);
            new Root();
            var provider = new CloudFeatureAvailabilityProvider(null);
            var raised = 0;
            provider.IsCloudRemoteProgrammingEnabledChanged += (sender, e) => raised++;

            Assert.True(provider.IsCloudRemoteProgrammingSupported);
            Assert.False(provider.IsCloudRemoteProgrammingEnabled);
            // Setting the value through the tab only stages it; the event count stays 0 until the
            // commit.
            new GeneralTabUserPreferencesFacade().EnableRemoteCloudProgramming = true;
            Assert.Equal(0, raised);
            // Committing applies the staged value; the provider then reports it on and has raised
            // its change event exactly once.
            manager.CommitPendingUpdates(false);

            Assert.True(provider.IsCloudRemoteProgrammingEnabled);
            Assert.Equal(1, raised);
        }

        /// <summary>An office system with no client, launched from the office system.</summary>
        private sealed class Root : OfficeSystemRoot
        {
            public override OfficeSystemName OfficeSystemName => OfficeSystemName.Standalone;
            public override string OfficeSystemDisplayName => "cloud";
            /// <summary>
            /// Accepts initialization without doing anything.
            /// </summary>
            public override bool Initialize(object[] initializationCriteria, Func<Guid?> autoSelectPatientId) => true;
        }

        private sealed class Services : IUserPreferenceServices
        {
            public Services(string root) => DefaultPreferencesFilesRootDirectory = root;

            public string Manufacturer => "Zenrovio";
            public string DefaultPreferencesFilesRootDirectory { get; }
            /// <summary>
            /// The office system supplies an empty document and saving to it does nothing, so the
            /// values come from the files under the root.
            /// </summary>
            public XmlDocument LoadFromOfficeSystem() => new XmlDocument();
            public void SaveToOfficeSystem(XmlDocument preferencesXml) { }
        }
    }
}
