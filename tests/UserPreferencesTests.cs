using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.GlobalViews.AudioFiles;
using ProFit.Framework.Utils;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Xunit;

namespace ProFit.Tests.UserPreferences
{
    /// <summary>
    /// The user preferences manager as the application starts it: the stored document comes from the
    /// office system, the defaults and the target audience offers from the manufacturer's folder.
    /// </summary>
    [Collection("TranslationContext")]
    public class UserPreferencesTests : IDisposable
    {
        private const string Offers = @"<TargetAudienceLocale default='Default'>
  <Region name='Europe'><Country name='Norway'><TargetAudience name='Zenrovio Norway' /></Country></Region>
  <TargetAudience name='Default' description='Default' catalogId='1' defaultLocale='en'><Locale name='en' description='English' /></TargetAudience>
  <TargetAudience name='Zenrovio Norway' description='Norway' catalogId='7' defaultLocale='no'><Locale name='no' description='Norsk' /><Locale name='en' description='English' /></TargetAudience>
</TargetAudienceLocale>";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "ProFitPreferences_" + Guid.NewGuid().ToString("N"));
        private readonly FakeServices _services;

        public UserPreferencesTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "Zenrovio"));
            File.WriteAllText(Path.Combine(_root, "Zenrovio", TargetAudienceLocalePreferences.FileName), Offers);
            WriteDefaults("Default", 10900, "en");
            WriteDefaults("Zenrovio Norway", 10900, "no");
            _services = new FakeServices(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The defaults file of a target audience: General holds the four locale preferences, Graph
        /// three settings; MuteDeviceAutomatically (12) and the removal of option 2 of the graphical
        /// view are new in version 10900. (Stored versions below 10706 take the start-up reset
        /// paths, which ask the user again.)
        /// </summary>
        private void WriteDefaults(string targetAudience, int version, string locale)
        {
            var xml = $@"<PFSNETUserPreferences version='{version}'>
  <General>
    <Region id='4' version='100' value='' /><Country id='5' version='100' value='' />
    <TargetAudience id='6' version='100' value='{targetAudience}' /><Locale id='7' version='100' value='{locale}' />
  </General>
  <Graph>
    <DefaultGraphicalView id='3' version='100' value='0'><Option value='0' /><Option value='1' /><Option value='2' /></DefaultGraphicalView>
    <DisplayMaxOutputCurve id='8' version='100' value='True' />
    <MuteDeviceAutomatically id='12' version='10900' value='False' />
  </Graph>
  <Commands><RemoveOption prefid='3' version='10900' valueToRemove='2' /></Commands>
</PFSNETUserPreferences>";
            // The manager names the file with a Windows separator between manufacturer and file.
            File.WriteAllText(Path.Combine(_root, "Zenrovio" + @"\ProFit_" + targetAudience + ".xml"), xml);
        }

        private static XmlDocument Stored(int version, string targetAudience, string locale, string graphicalView)
        {
            var doc = new XmlDocument();
            doc.LoadXml($@"<PFSNETUserPreferences version='{version}'>
  <General>
    <Region id='4' version='100' value='Europe' /><Country id='5' version='100' value='Norway' />
    <TargetAudience id='6' version='100' value='{targetAudience}' /><Locale id='7' version='100' value='{locale}' />
  </General>
  <Graph>
    <DefaultGraphicalView id='3' version='100' value='{graphicalView}'><Option value='0' /><Option value='1' /><Option value='2' /></DefaultGraphicalView>
    <DisplayMaxOutputCurve id='8' version='100' value='False' />
  </Graph>
</PFSNETUserPreferences>");
            return doc;
        }

        [Fact]
        public void FirstStartTakesTheAnsweredTargetAudiencesDefaultsAndSavesThem()
        {
            EventHandler<UserPreferencesManager.MissingTargetAudienceEventArgs> answer = (sender, e) =>
            {
                e.Region = "Europe";
                e.Country = "Norway";
                e.TargetAudience = "Zenrovio Norway";
                e.Locale = "no";
            };
            UserPreferencesManager.TargetAudiencePreferenceMissing += answer;
            try
            {
                var manager = new UserPreferencesManager(_services);

                Assert.Equal("Zenrovio Norway", manager.GetStringPreference(UserPreference.TargetAudience));
                Assert.Equal("Norway", manager.GetStringPreference(UserPreference.Country));
                Assert.Equal("no", manager.GetStringPreference(UserPreference.Locale));
                Assert.True(manager.GetBoolPreference(UserPreference.DisplayMaxOutputCurve));
                var saved = Assert.Single(_services.Saved);
                Assert.Equal("Europe", saved.SelectSingleNode("//*[@id='4']").Attributes["value"].Value);
            }
            finally
            {
                UserPreferencesManager.TargetAudiencePreferenceMissing -= answer;
                GC.KeepAlive(answer);
            }
        }

        /// <summary>
        /// A first start on the shipped defaults (the office system holds no preferences), answering
        /// the first region, country and target audience the shipped offers list.
        /// </summary>
        private UserPreferencesManager StartOnTheShippedDefaults()
        {
            var shipped = new FakeServices(Path.Combine(Path.GetDirectoryName(typeof(UserPreferencesManager).Assembly.Location), "Manufacturers"));
            var offers = new TargetAudienceLocalePreferences(shipped);
            EventHandler<UserPreferencesManager.MissingTargetAudienceEventArgs> answer = (sender, e) =>
            {
                var region = offers.GetRegionList()[0];
                var country = offers.GetCountryList(region)[0];
                var targetAudience = offers.GetTargetAudienceList(country)[0].Name;
                e.Region = region;
                e.Country = country;
                e.TargetAudience = targetAudience;
                e.Locale = offers.GetDefaultLocale(targetAudience);
            };
            UserPreferencesManager.TargetAudiencePreferenceMissing += answer;
            try
            {
                // On Windows the manager finds "Zenrovio\ProFit_Default.xml" in the folder; here the
                // test puts the shipped file under that name.
                File.Copy(Path.Combine(shipped.DefaultPreferencesFilesRootDirectory, "Zenrovio", "ProFit_Default.xml"),
                    Path.Combine(_root, "Zenrovio" + @"\ProFit_Default.xml"), true);
                File.Copy(Path.Combine(shipped.DefaultPreferencesFilesRootDirectory, "Zenrovio", TargetAudienceLocalePreferences.FileName),
                    Path.Combine(_root, "Zenrovio", TargetAudienceLocalePreferences.FileName), true);

                return new UserPreferencesManager(_services);
            }
            finally
            {
                UserPreferencesManager.TargetAudiencePreferenceMissing -= answer;
                GC.KeepAlive(answer);
            }
        }

        [Fact]
        public void TheShippedDefaultsStartTheDefaultAudienceWithEveryPreference()
        {
            var manager = StartOnTheShippedDefaults();

            Assert.Equal("Default", manager.GetStringPreference(UserPreference.TargetAudience));
            Assert.Equal("en", manager.GetStringPreference(UserPreference.Locale));
            foreach (UserPreference preference in Enum.GetValues(typeof(UserPreference)))
            {
                Assert.NotNull(manager.GetStringPreference(preference));
            }
        }

        /// <summary>
        /// The shipped defaults read as the program reads them: the facades take the shared manager from
        /// UserPreferencesManagerProxy, whose own services find the defaults folder through AppPathManager
        /// (Windows only), so the test hands the proxy the manager started on the shipped files.
        /// </summary>
        [Fact]
        public void TheShippedDefaultsReadThroughTheProgramsTypedGetters()
        {
            var sharedManager = typeof(UserPreferencesManagerProxy).GetField("_manager", BindingFlags.NonPublic | BindingFlags.Static);
            var manager = StartOnTheShippedDefaults();
            sharedManager.SetValue(null, manager);
            try
            {
                // The cloud availability at start-up and the general and configuration tabs.
                var general = new GeneralTabUserPreferencesFacade();
                Assert.False(general.EnableRemoteCloudProgramming);
                Assert.False(general.DisplayLRRL || general.DisplayDownUp || general.DisplaySprinklerIncrease || general.EnableOneWayMemoryLinking);
                // The fitting maps the default graphical view to its coupler and level unit, and throws on a view it lacks.
                foreach (var map in new[] { "GetCouplerFromGraphicalDisplay", "GetLevelUnitFromGraphicalDisplay" })
                {
                    typeof(ModelAndTargetParameters).GetMethod(map, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { general.DefaultGraphicalViewAsEnum });
                }

                // The start of a fitting reads the default formula; the list manager offers it.
                Assert.Equal(FittingFormulaName.Genesis, new TargetTabUserPreferencesFacade().DefaultAdultFittingFormula);
                Assert.Equal(FittingFormulaName.Genesis, FittingFormulaListManager.Instance.GetDefaultFittingFormulaOutsideFitting(PatientAgeGroup.Unknown, null, null));
                Assert.Equal(new[] { FittingFormulaName.Genesis }, FittingFormulaListManager.Instance.DefaultFittingFormulas.Keys);

                // The device guide tab, the DSL v5 options (each transducer offered by number and name) and the real-ear view.
                Assert.All(new DeviceGuideTabUserPreferencesFacade().TipsForSuccess, tip => Assert.False(tip.Include));
                var dsl = new DSLv5AccessUserPreferencesFacade();
                Assert.Equal(dsl.TransducerType.ToString(CultureInfo.InvariantCulture), dsl.TransducerTypeOptions.Rows[0]["value"]);
                Assert.NotEmpty(dsl.TransducerTypeOptions.Rows[0]["name"].ToString());
                Assert.False(manager.GetBoolPreference(UserPreference.AutoREMIncludeSoftInputLevel) || manager.GetBoolPreference(UserPreference.AutoREMIncludeLoudInputLevel));
                Assert.Equal(0, manager.GetIntPreference(UserPreference.AutoREMMPOSweepLevel));
                Assert.Equal(-1, manager.GetIntPreference(UserPreference.AutoREMMaxSoundLevel));
            }
            finally
            {
                sharedManager.SetValue(null, null);
            }
        }

        /// <summary>
        /// The audio files manager's data as its constructor sets it up, on the default map and a user map the test
        /// names: the constructor also makes the user's map folder through AppPathManager (advapi32, Windows only).
        /// </summary>
        private static AudioFilesDataManager AudioFilesData(string defaultMap, string userMap)
        {
            var data = (AudioFilesDataManager)RuntimeHelpers.GetUninitializedObject(typeof(AudioFilesDataManager));
            foreach (var (field, value) in new (string, object)[] { ("_AudioFiles", new List<AudioFile>()), ("_Categories", new List<Category>()), ("_InspireMapFileName", defaultMap), ("_UserMapFileName", userMap) })
            {
                typeof(AudioFilesDataManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, value);
            }
            return data;
        }

        /// <summary>
        /// The preferences dialog opening on the shipped files (Preferences -> UserPreferencesViewModel): the audio
        /// files tab loads the default map of the audience and locale beside the program (the load every patient
        /// change runs too), seeding the user's map from it on a first start; a category added there reads back
        /// through the map's relation; and the configuration tab reads the voice language, which falls back to the
        /// voice set the facade names.
        /// </summary>
        [Fact]
        public void ThePreferencesDialogsDataOpensOnTheShippedFiles()
        {
            var sharedManager = typeof(UserPreferencesManagerProxy).GetField("_manager", BindingFlags.NonPublic | BindingFlags.Static);
            sharedManager.SetValue(null, StartOnTheShippedDefaults());
            try
            {
                var general = new GeneralTabUserPreferencesFacade();
                var map = $"AudioFilesMap.{general.TargetAudience}.{general.Locale}.xml";
                var defaultMap = Path.Combine(AppContext.BaseDirectory, "Default Media Map", map);
                var audioFiles = AudioFilesData(defaultMap, Path.Combine(_root, map));
                // A first start's seeding of the user's map (the last step of CopyOldData, which reads AppPathManager's folders).
                typeof(AudioFilesDataManager).GetMethod("RecreateMediaFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(audioFiles, null);
                audioFiles.LoadData();
                Assert.Equal(AudioFilesManagementManager.AUDIO_FILES_MGMT_LIST_ALL, Assert.Single(audioFiles.Categories).ID);
                audioFiles.AddCategory(new Category { ID = "Mine", Type = "Custom", DisplayName = "Mine", AudioFiles = new List<AudioFile>() });
                audioFiles.Save();
                var reopened = AudioFilesData(defaultMap, Path.Combine(_root, map));
                reopened.LoadData();
                Assert.Contains(reopened.Categories, c => c.ID == "Mine");

                // The start sets the catalog of the target audience before anything reads the product data.
                if (NGDataUtils.GetCatalogId() == int.MinValue)
                {
                    NGDataUtils.SetCatalogId(0);
                }
                Assert.Equal(GeneralAccessUserPreferencesFacade.DefaultLanguageIdentifier, general.VoiceLanguage.PlatformNeutralID);
            }
            finally
            {
                sharedManager.SetValue(null, null);
            }
        }

        /// <summary>
        /// Restore Defaults as the dialog's command runs it on the shipped defaults: a preference a tab applied
        /// (remote programming, the configuration tab's switch) reads back through the tab's facade at its shipped value.
        /// </summary>
        [Fact]
        public void RestoreDefaultsBringsAnAppliedPreferenceBackToItsShippedValue()
        {
            var sharedManager = typeof(UserPreferencesManagerProxy).GetField("_manager", BindingFlags.NonPublic | BindingFlags.Static);
            sharedManager.SetValue(null, StartOnTheShippedDefaults());
            try
            {
                var general = new GeneralTabUserPreferencesFacade { EnableRemoteCloudProgramming = true };
                UserPreferencesManagerProxy.Manager.CommitPendingUpdates(false);
                Assert.True(general.EnableRemoteCloudProgramming);

                UserPreferencesManagerProxy.Manager.RestoreToDefaults();

                Assert.False(general.EnableRemoteCloudProgramming);
            }
            finally
            {
                sharedManager.SetValue(null, null);
            }
        }

        [Fact]
        public void AnOlderStoredDocumentIsUpgradedKeepingTheUsersValues()
        {
            _services.Stored = Stored(10800, "Zenrovio Norway", "no", "2");

            var manager = new UserPreferencesManager(_services);

            // The user's own setting stays, the new preference comes from the defaults, and the
            // removed option is no longer selected nor offered.
            Assert.False(manager.GetBoolPreference(UserPreference.DisplayMaxOutputCurve));
            Assert.False(manager.GetBoolPreference(UserPreference.MuteDeviceAutomatically));
            Assert.Equal(0, manager.GetIntPreference(UserPreference.DefaultGraphicalView));
            var saved = Assert.Single(_services.Saved);
            Assert.Equal("10900", saved.DocumentElement.GetAttribute("version"));
            Assert.Equal(2, saved.SelectNodes("//*[@id='3']/Option").Count);
            Assert.NotNull(saved.SelectSingleNode("//Commands/RemoveOption"));
        }

        [Fact]
        public void ALocaleTheTargetAudienceDoesNotOfferIsReplacedByItsDefault()
        {
            _services.Stored = Stored(10800, "Default", "no", "0");

            var manager = new UserPreferencesManager(_services);

            Assert.Equal("en", manager.GetStringPreference(UserPreference.Locale));
        }

        [Fact]
        public void PendingChangesApplyOnlyOnCommitAndAreAnnouncedAsOneBatch()
        {
            _services.Stored = Stored(10800, "Zenrovio Norway", "no", "0");
            var manager = new UserPreferencesManager(_services);
            _services.Saved.Clear();
            var heard = new List<string>();
            UserPreferencesManager.StartUserPreferencesChangedEventHandler start = () => heard.Add("start");
            UserPreferencesManager.UserPreferenceChangedEventHandler changed = p => heard.Add(p.ToString());
            UserPreferencesManager.EndUserPreferencesChangedEventHandler end = () => heard.Add("end");
            manager.StartUserPreferencesChanged += start;
            manager.UserPreferenceChanged += changed;
            manager.EndUserPreferencesChanged += end;

            manager.SetPendingBoolPreference(UserPreference.DisplayMaxOutputCurve, true);
            manager.SetPendingBoolPreference(UserPreference.DisplayMaxOutputCurve, true);
            manager.SetPendingIntPreference(UserPreference.DefaultGraphicalView, 1);
            Assert.False(manager.GetBoolPreference(UserPreference.DisplayMaxOutputCurve));
            Assert.True(manager.GetBoolPreference(UserPreferencesManager.PreferenceSource.Pending, UserPreference.DisplayMaxOutputCurve));

            manager.CommitPendingUpdates(false);

            Assert.True(manager.GetBoolPreference(UserPreference.DisplayMaxOutputCurve));
            Assert.Equal(new[] { "start", "DisplayMaxOutputCurve", "DefaultGraphicalView", "end" }, heard);
            Assert.Single(_services.Saved);
            GC.KeepAlive(start);
            GC.KeepAlive(changed);
            GC.KeepAlive(end);
        }

        [Fact]
        public void AFailedSaveKeepsTheChangesPendingAndIsReportedUnlessSwallowed()
        {
            _services.Stored = Stored(10800, "Zenrovio Norway", "no", "0");
            var manager = new UserPreferencesManager(_services);
            _services.FailSaves = true;
            manager.SetPendingBoolPreference(UserPreference.DisplayMaxOutputCurve, true);

            Assert.Throws<Exception>(() => manager.CommitPendingUpdates(false));
            manager.CommitPendingUpdates(true);

            _services.FailSaves = false;
            manager.CommitPendingUpdates(false);
            Assert.True(manager.GetBoolPreference(UserPreference.DisplayMaxOutputCurve));
        }

        [Fact]
        public void RestoringDefaultsKeepsWhereTheUserIsAndAnnouncesEveryPreference()
        {
            _services.Stored = Stored(10800, "Zenrovio Norway", "en", "1");
            var manager = new UserPreferencesManager(_services);
            var heard = new List<UserPreference>();
            UserPreferencesManager.UserPreferenceChangedEventHandler changed = heard.Add;
            manager.UserPreferenceChanged += changed;

            manager.RestoreToDefaults();

            Assert.True(manager.GetBoolPreference(UserPreference.DisplayMaxOutputCurve));
            Assert.Equal(0, manager.GetIntPreference(UserPreference.DefaultGraphicalView));
            Assert.Equal("Europe", manager.GetStringPreference(UserPreference.Region));
            Assert.Equal("en", manager.GetStringPreference(UserPreference.Locale));
            Assert.Equal(Enum.GetValues(typeof(UserPreference)).Length, heard.Count);
            GC.KeepAlive(changed);
        }

        [Fact]
        public void APendingXmlPreferenceMustBeWellFormed()
        {
            _services.Stored = Stored(10800, "Zenrovio Norway", "no", "0");
            var manager = new UserPreferencesManager(_services);

            Assert.Throws<XmlException>(() => manager.SetPendingXmlPreference(UserPreference.DefaultGraphicalView, "<Any><Option value='5'></Any>"));
            manager.SetPendingXmlPreference(UserPreference.DefaultGraphicalView, "<Any><Option value='5' /></Any>");
            manager.CommitPendingUpdates(false);

            Assert.Contains("<Option value=\"5\" />", manager.GetXmlPreference(UserPreference.DefaultGraphicalView));
            Assert.Equal(0, manager.GetIntPreference(UserPreference.DefaultGraphicalView));
        }

        [Fact]
        public void OffersListCountriesAudiencesLocalesAndCatalogs()
        {
            var offers = new TargetAudienceLocalePreferences(_services);

            Assert.Equal(new[] { "Europe" }, offers.GetRegionList());
            Assert.Equal(new[] { "Norway" }, offers.GetCountryList("Europe"));
            Assert.Equal(new[] { "Zenrovio Norway" }, offers.GetTargetAudienceList("Norway").Select(t => t.Name));
            Assert.Equal(new[] { "no", "en" }, offers.GetLocaleList("Zenrovio Norway").Select(l => l.Name));
            Assert.Equal(7, offers.GetCatalogID("Zenrovio Norway"));
            Assert.Equal("Default", offers.DefaultTargetAudience);
            Assert.False(offers.IsTargetAudienceValid("Zenrovio Mars"));
            Assert.False(offers.IsLocaleValid("no", "Default"));
        }

        private sealed class FakeServices : IUserPreferenceServices
        {
            public FakeServices(string root)
            {
                DefaultPreferencesFilesRootDirectory = root;
            }

            public string Manufacturer => "Zenrovio";

            public string DefaultPreferencesFilesRootDirectory { get; }

            public XmlDocument Stored { get; set; } = new XmlDocument();

            public List<XmlDocument> Saved { get; } = new List<XmlDocument>();

            public bool FailSaves { get; set; }

            public void SaveToOfficeSystem(XmlDocument preferencesXml)
            {
                if (FailSaves)
                {
                    throw new IOException("The office system refused the save.");
                }

                Saved.Add(preferencesXml);
            }

            public XmlDocument LoadFromOfficeSystem()
            {
                return Stored;
            }
        }
    }
}
