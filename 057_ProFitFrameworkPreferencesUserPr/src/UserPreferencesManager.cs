/*
 * Loads the stored preferences document through IUserPreferenceServices, then decides whether to
 * keep it, reset its region, country, target audience and locale, or replace it after asking the
 * user. It then brings the document in line with the defaults file for its target audience. The
 * constructor does all of this in one pass. It validates the four selections, raises the static
 * TargetAudiencePreferenceMissing event so a handler can supply new ones, and replays the
 * version-tagged changes in the defaults up or down. It then fills in missing preferences, repairs
 * the target audience and locale, and saves only if something changed. After construction, reads
 * come from the active data or from a pending copy that is cloned on first use. Writes go to the
 * pending copy and record which preferences changed. Committing replaces the active data, saves it
 * and fires a start event, one event per changed preference, and an end event, in that order.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Resources.GlobalResources;
using Shared.Framework.Components;

namespace ProFit.Framework.Preferences.UserPreferences
{
    /// <summary>
    /// One instance owns the active preferences, the pending edit copy and the list of preferences
    /// changed in that copy. The active data is assigned before the constructor returns, so the
    /// getters can use it at once.
    /// </summary>
    public sealed class UserPreferencesManager
    {
        #region Nested Types

        /// <summary>
        /// Raised once by SetPreferences before the per-preference notifications of a commit or
        /// restore.
        /// </summary>
        public delegate void StartUserPreferencesChangedEventHandler();

        /// <summary>
        /// Raised once by SetPreferences after the last per-preference notification.
        /// </summary>
        public delegate void EndUserPreferencesChangedEventHandler();

        /// <summary>
        /// Receives one preference per call, once for each entry in the changed collection passed
        /// to SetPreferences.
        /// </summary>
        public delegate void UserPreferenceChangedEventHandler(UserPreference changedPreference);

        /// <summary>
        /// Passed to TargetAudiencePreferenceMissing handlers, which answer by setting these
        /// properties. The constructor reads them back after the event returns and ignores the
        /// answer unless both TargetAudience and Locale are non-empty.
        /// </summary>
        public class MissingTargetAudienceEventArgs : EventArgs
        {
            /// <summary>
            /// Every property starts as an empty string, so an untouched property reads as "no
            /// answer" in the constructor's empty checks rather than as null.
            /// </summary>
            public MissingTargetAudienceEventArgs()
            {
                Region = String.Empty;
                Country = String.Empty;
                TargetAudience = String.Empty;
                Locale = String.Empty;
            }

            /// <summary>
            /// Setters are public so handlers can fill in the answer; getters are internal, so only
            /// this assembly reads it back.
            /// </summary>
            public String Region { internal get; set; }
            public String Country { internal get; set; }
            public String TargetAudience { internal get; set; }
            public String Locale { internal get; set; }
        }

        /// <summary>
        /// Chooses which copy the two-argument getters read: the committed active data or the
        /// pending edit copy.
        /// </summary>
        public enum PreferenceSource
        {
            Active,
            Pending
        }

        #endregion
        /// <summary>
        /// Committed preferences. Built in the constructor, then replaced by a deep clone each time
        /// SetPreferences runs.
        /// </summary>
        private UserPreferencesData _UserPreferencesData;
        /// <summary>
        /// Backing field for PendingUpdatePreferences. Null means no pending copy exists, and the
        /// next access clones the active data.
        /// </summary>
        private UserPreferencesData _PendingUpdatePreferences;
        /// <summary>
        /// Preferences changed in the pending copy, each added at most once. It decides whether a
        /// commit does anything and which change events it fires.
        /// </summary>
        private UserPreferencesCollection _PendingPreferencesChanged;
        /// <summary>
        /// Supplies the stored document, the defaults root folder and manufacturer, and the save
        /// target.
        /// </summary>
        private readonly IUserPreferenceServices _UserPreferenceServices;
        /// <summary>
        /// A stored document whose version attribute is below this value is checked by
        /// DetermineIfWeNeedToResetForBirch.
        /// </summary>
        private const int BIRCH_PREFERENCE_VERSION = 10603;
        /// <summary>
        /// Stored TaldaVan UK documents below this version are reset.
        /// </summary>
        private const int TALDAVAN_UK_EAGAN_TA_RESET_PREFERENCE_VERSION = 10706;
        /// <summary>
        /// Win32 close message, posted to the splash window so a prompt shown during construction
        /// is not hidden behind it.
        /// </summary>
        public const int WM_CLOSE = 16;
        /// <summary>
        /// Backing store for UserPreferenceChanged. FireUserPreferenceChangedEvent invokes nothing
        /// while it is null.
        /// </summary>
        private WeakMulticastDelegate<UserPreferenceChangedEventHandler> _UserPreferenceChanged;
        private WeakMulticastDelegate<StartUserPreferencesChangedEventHandler> _StartUserPreferencesChanged;
        private WeakMulticastDelegate<EndUserPreferencesChangedEventHandler> _EndUserPreferencesChanged;
        /// <summary>
        /// Static so handlers can attach before any manager exists. The constructor raises it
        /// during construction, which is the only point where an answer is read.
        /// </summary>
        private static WeakMulticastDelegate<EventHandler<MissingTargetAudienceEventArgs>> _targetAudiencePreferenceMissing;

        /// <summary>
        /// Win32 lookup of a top-level window by class name; returns IntPtr.Zero when no such
        /// window exists.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError=true)]
        public static extern IntPtr FindWindow(string className, string windowName);

        /// <summary>
        /// Queues a message to the window's thread and returns without waiting for it to be
        /// handled.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError=true)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// When true, the constructor skips WarnUserOnTargetAudienceNotSupported for a stored
        /// target audience that fails validation.
        /// </summary>
        public static bool OfficeSystemIsPatientBase = false;
        /// <summary>
        /// Called through a null-conditional invoke, so leaving it unset simply skips the warning.
        /// </summary>
        public static Action WarnUserOnTargetAudienceNotSupported { get; set; }
        public static Action WarnUserOnResetOfRegionCountryTALocale { get; set; }
        /// <summary>
        /// Returns true only when the target audience is "Default" or starts with one of three
        /// listed prefixes, and the local time zone is not in IsUsTimeZone's list. For example, a
        /// prefixed audience on a machine set to a non-US zone gives true; the same audience on
        /// Eastern Standard Time gives false.
        /// </summary>
        private bool ShouldWeResetThePreferencesForBirch(string targetAudience)
        {
            var retval = (true &&
                          (targetAudience == "Default" || targetAudience.StartsWith("Zenrovio") || targetAudience.StartsWith("Brarilio") ||
                           targetAudience.StartsWith("TaldaVan")) &&
                          (!IsUsTimeZone()));
            return retval;
        }

        /// <summary>
        /// Compares the local zone's Windows time zone id with seven fixed ids, ignoring case. A
        /// machine on any other zone, US or not, is treated as outside the list.
        /// </summary>
        private bool IsUsTimeZone()
        {
            TimeZoneInfo timezone = TimeZoneInfo.Local;
            var usStandardAbbreviations = new string[]
                                              {
                                                  "Eastern Standard Time", "Central Standard Time", "Mountain Standard Time",
                                                  "Pacific Standard Time", "Alaskan Standard Time", "Hawaiian Standard Time",
                                                  "US Mountain Standard Time"
                                              };
            return usStandardAbbreviations.Contains(timezone.Id, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Examines only documents whose version is below BIRCH_PREFERENCE_VERSION and that have
        /// content. A version of 0, which the constructor uses when the attribute cannot be parsed,
        /// also counts as below. The stored target audience is read through a temporary
        /// UserPreferencesData and judged by ShouldWeResetThePreferencesForBirch, and a positive
        /// result is logged.
        /// </summary>
        private bool DetermineIfWeNeedToResetForBirch(int officeVersion, XmlDocument officeXmlDoc)
        {
            string targetAudience = string.Empty;
            var needToResetPreferences = false;
            if (officeVersion < BIRCH_PREFERENCE_VERSION)
            {
                if (officeXmlDoc != null && officeXmlDoc.InnerXml != string.Empty)
                {
                    var dataPar = new UserPreferencesData(officeXmlDoc);
                    targetAudience = dataPar.GetStringPreference(UserPreference.TargetAudience);
                    needToResetPreferences = ShouldWeResetThePreferencesForBirch(targetAudience);
                }
                if (needToResetPreferences)
                    BasicLogManager.GetLogger(GetType())
                        .Info("The region, country, target audience, and locale are being reset due to Birch target audience overhaul.");
            }
            return needToResetPreferences;
        }

        /// <summary>
        /// Unlike the Birch check, this reads the target audience before looking at the version. It
        /// resets only when the audience equals TargetAudience.TaldaVanUK exactly and the version
        /// is below the reset constant. For example, version 10700 qualifies and 10706 does not.
        /// </summary>
        private bool DetermineIfWeNeedToResetForTaldaVanUK(int officeVersion, XmlDocument officeXmlDoc)
        {
            string targetAudience = string.Empty;
            var needToResetPreferences = false;
            if (officeXmlDoc != null && officeXmlDoc.InnerXml != string.Empty)
            {
                var dataPar = new UserPreferencesData(officeXmlDoc);
                targetAudience = dataPar.GetStringPreference(UserPreference.TargetAudience);

                if (targetAudience == TargetAudience.TaldaVanUK && officeVersion < TALDAVAN_UK_EAGAN_TA_RESET_PREFERENCE_VERSION)
                {
                    needToResetPreferences = true;
                    BasicLogManager.GetLogger(GetType()).Info("The region, country, target audience, and locale are being reset due to TaldaVan UK target audience requirements.");
                }
            }

            return needToResetPreferences;
        }

        /// <summary>
        /// Every save-worthy change in the steps below sets finalUTFBeforeNoBOMBytes, and that one
        /// flag decides the single save at the end. Exceptions from loading a defaults file, such
        /// as the FileNotFoundException from GetUserPreferenceDefaultsFilename, are not caught and
        /// leave the constructor.
        /// </summary>
        public UserPreferencesManager(IUserPreferenceServices userPreferenceServices)
        {
            _UserPreferenceServices = userPreferenceServices;
            // Save flag. Set by every step that changes the document, and checked once just before
            // the pending state is initialized.
            var finalUTFBeforeNoBOMBytes = false;
            _UserPreferencesData = null;
            // Target audience catalogue, used to validate the stored selections and to supply
            // fallback audiences and locales.
            var TALPrefs = new TargetAudienceLocalePreferences(_UserPreferenceServices);
            var officeXmlDoc = _UserPreferenceServices.LoadFromOfficeSystem();

            var dataPar = (UserPreferencesData)null;
            string targetAudience = string.Empty;
            // All four validity flags start true. When validation is skipped by a reset or the
            // marker file, only an empty document or the marker file can force the prompt.
            var validTargetAudience = true;
            var validRegion = true;
            var validCountry = true;
            var validLocale = true;
            // Stays 0 when the document, its root or its version attribute is missing or not an
            // integer. 0 is below both reset constants.
            int officeVersion = 0;
            int intVar;
	        // The null-conditional chain hands TryParse a null when there is no document or root,
	        // and TryParse then returns false instead of throwing.
	        if (Int32.TryParse(officeXmlDoc?.DocumentElement?.GetAttribute("version"), NumberStyles.Integer,
	            CultureInfo.InvariantCulture, out intVar))
	        {
		        officeVersion = intVar;
		        BasicLogManager.GetLogger(GetType()).Info($"User Preferences version = {intVar}");
	        }
	        else
	        {
		        BasicLogManager.GetLogger(GetType()).Info("User Preferences version not a valid integer.  Version was:  " + officeXmlDoc?.DocumentElement?.GetAttribute("version"));
	        }

            // The presence of this file in My Documents asks for the stored preferences to be
            // discarded. It is deleted after the prompt has run.
            string deleteFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                                                       "ClearProFitPreferences.txt");
            var deleteFileExists = File.Exists(deleteFilename);

            // Both checks run regardless of the marker file. Any of the three conditions skips the
            // validation branch below.
            var resetPreferenceForBirch = DetermineIfWeNeedToResetForBirch(officeVersion, officeXmlDoc);
            var resetPreferenceForTaldaVanUK = DetermineIfWeNeedToResetForTaldaVanUK(officeVersion, officeXmlDoc);
            if (deleteFileExists || resetPreferenceForBirch || resetPreferenceForTaldaVanUK)
            {
                // The splash window is found by class name and closed before any prompt. Nothing
                // is done when it is not open.
                var splashFormHandle = UserPreferencesManager.FindWindow("ProFitSplashScreen", null);
                if (splashFormHandle != IntPtr.Zero)
                {
                    UserPreferencesManager.PostMessage(splashFormHandle, UserPreferencesManager.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }

                // A user-requested clear is tracked only when the marker file alone caused the
                // reset, not when a version reset also applied.
                if (deleteFileExists && !resetPreferenceForBirch && !resetPreferenceForTaldaVanUK)
                {
                    TrackData.TrackPreferencesCleared();
                }
            }
            else if (officeXmlDoc != null && officeXmlDoc.InnerXml != String.Empty)
            {
                try
                {
                    dataPar = new UserPreferencesData(officeXmlDoc);
                    targetAudience = dataPar.GetStringPreference(UserPreference.TargetAudience);

                    // An unknown target audience closes the splash window and, unless
                    // OfficeSystemIsPatientBase is set, warns the user before the prompt below.
                    if (!TALPrefs.IsTargetAudienceValid(targetAudience))
                    {
                        validTargetAudience = false;
                        var splashFormHandle = UserPreferencesManager.FindWindow("ProFitSplashScreen", null);
                        if (splashFormHandle != IntPtr.Zero)
                        {
                            UserPreferencesManager.PostMessage(splashFormHandle, UserPreferencesManager.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                        }

                        if (!OfficeSystemIsPatientBase)
                        {
                            WarnUserOnTargetAudienceNotSupported?.Invoke();
                        }
                    }

                    // A missing or unparsable setting counts as true, so filtering is on unless
                    // the setting is explicitly false.
                    bool FilterTargetAudiences;
                    if (!Boolean.TryParse(AppConfigSettings.GetAppSettingFromAnywhere("FilterTargetAudiences"), out FilterTargetAudiences))
                        FilterTargetAudiences = true;

                    // A region or country counts as valid only when the preference exists and its
                    // value is not an empty string.
                    validRegion = dataPar.HasPreference(UserPreference.Region) &&
                                  dataPar.GetStringPreference(UserPreference.Region) != String.Empty;
                    validCountry = dataPar.HasPreference(UserPreference.Country) &&
                                   dataPar.GetStringPreference(UserPreference.Country) != String.Empty;
                    // validLocale becomes false when the stored target audience is not among the
                    // audiences listed for the stored country. With filtering off, or with an
                    // empty region or country, it keeps its initial true.
                    if (FilterTargetAudiences && validRegion && validCountry)
                    {
                        var regionOptions = TALPrefs.RegionOptions;
                        var countryOptions =
                            TALPrefs.GetCountryOptions(dataPar.GetStringPreference(UserPreference.Region));
                        validLocale =
                            TALPrefs.GetTargetAudienceList(dataPar.GetStringPreference(UserPreference.Country)).Any(
                                                 tal => tal.Name == targetAudience);
                    }
                }
                catch
                {
                    // Any exception while reading or validating the stored document is handled
                    // like the marker file. deleteFileExists becomes true, which forces the prompt
                    // and a delete attempt below.
                    deleteFileExists = true;
                }
            }

            // This branch wins over the Birch and TaldaVan UK resets. If a document is missing or
            // invalid, the user is asked, and no upgrade runs.
            if ((officeXmlDoc == null || officeXmlDoc.InnerXml == String.Empty) ||
                 (!validTargetAudience || !validRegion || !validCountry || !validLocale) || deleteFileExists)
            {
                BasicLogManager.GetLogger(GetType()).Info("User Preferences is prompting for Region/Country/TargetAudience/Locale.");
                // Handlers fill these args in place; the event returns nothing else.
                var ea = new MissingTargetAudienceEventArgs();
                FireTargetAudiencePreferenceMissing(ea);

                // The answer is used only when both a target audience and a locale are given. The
                // defaults for that audience then replace the stored document entirely, and the
                // four answers are written into a new active data object. No upgrade pass runs in
                // this branch.
                if (ea.TargetAudience != String.Empty && ea.Locale != String.Empty)
                {
                    officeXmlDoc = LoadUserPreferenceDefaults(ea.TargetAudience);
                    if (officeXmlDoc != null)
                    {
                        _UserPreferencesData = new UserPreferencesData(officeXmlDoc);
                        _UserPreferencesData.SetStringPreference(UserPreference.Region, ea.Region);
                        _UserPreferencesData.SetStringPreference(UserPreference.Country, ea.Country);
                        _UserPreferencesData.SetStringPreference(UserPreference.TargetAudience, ea.TargetAudience);
                        _UserPreferencesData.SetStringPreference(UserPreference.Locale, ea.Locale);
                        finalUTFBeforeNoBOMBytes = true;
                    }
                }

                // Replaces only a missing or empty document, with the defaults of
                // TALPrefs.SelectedTargetAudience. When the prompt gave no answer, a stored but
                // invalid document is kept and repaired by the target audience and locale checks
                // below.
                if (officeXmlDoc == null || officeXmlDoc.InnerXml == String.Empty)
                    officeXmlDoc = LoadUserPreferenceDefaults(TALPrefs.SelectedTargetAudience);

                // The marker file is removed so the clear happens once. A failed delete is only
                // logged, which leaves the file in place to trigger again on the next start.
                if (deleteFileExists)
                {
                    try
                    {
                        File.Delete(deleteFilename);
                    }
                    catch (Exception ex)
                    {
                        BasicLogManager.GetLogger(GetType()).Error("Error (not shown to user) when trying to delete:  " + deleteFilename, ex);
                    }
                }
            }
            else if (resetPreferenceForBirch || resetPreferenceForTaldaVanUK)
            {
                BasicLogManager.GetLogger(GetType()).Info("User Preferences is prompting for Region/Country/TargetAudience/Locale.");

                WarnUserOnResetOfRegionCountryTALocale();

                // The stored document is kept, and only the value attributes of the first Region,
                // Country, TargetAudience and Locale elements found by XPath are overwritten. The
                // upgrade pass then runs on the edited document.
                var ea = new MissingTargetAudienceEventArgs();
                FireTargetAudiencePreferenceMissing(ea);
                if (ea.TargetAudience != String.Empty && ea.Locale != String.Empty && officeXmlDoc != null)
                {
                    (officeXmlDoc.SelectSingleNode("//Region").Attributes["value"].Value) = ea.Region;
                    (officeXmlDoc.SelectSingleNode("//Country").Attributes["value"].Value) = ea.Country;
                    (officeXmlDoc.SelectSingleNode("//TargetAudience").Attributes["value"].Value) = ea.TargetAudience;
                    (officeXmlDoc.SelectSingleNode("//Locale").Attributes["value"].Value) = ea.Locale;
                    // Keeps the active data null so it is rebuilt from the edited document after
                    // the upgrade pass.
                    _UserPreferencesData = null;
                    finalUTFBeforeNoBOMBytes = true;
                }

                // Runs whether or not the user answered, carrying forward any save already
                // requested.
                finalUTFBeforeNoBOMBytes = UpgradeOrDowngradePreferences(
                    TALPrefs, officeXmlDoc, officeVersion, finalUTFBeforeNoBOMBytes);
            }
            else
            {
                // Normal path: a valid stored document is reconciled with its defaults, and the
                // returned flag says whether it changed.
                finalUTFBeforeNoBOMBytes = UpgradeOrDowngradePreferences(
                    TALPrefs, officeXmlDoc, officeVersion, finalUTFBeforeNoBOMBytes);
            }

            // Still null here on every path except an answered prompt in the first branch.
            if (_UserPreferencesData == null)
                _UserPreferencesData = new UserPreferencesData(officeXmlDoc);

            // Final repair, run on every path. An invalid target audience is replaced by TALPrefs'
            // selected audience and that audience's selected locale. Otherwise an invalid locale
            // for a valid audience is replaced by the audience's default locale. Either change
            // forces a save.
            var finalTargetAudienceBeforeNoBOMBytes = _UserPreferencesData.GetStringPreference(UserPreference.TargetAudience);
            if (!TALPrefs.IsTargetAudienceValid(finalTargetAudienceBeforeNoBOMBytes))
            {
                _UserPreferencesData.SetStringPreference(UserPreference.TargetAudience, TALPrefs.SelectedTargetAudience);
                _UserPreferencesData.SetStringPreference(UserPreference.Locale, TALPrefs.GetSelectedLocale(TALPrefs.SelectedTargetAudience));
                finalUTFBeforeNoBOMBytes = true;
            }
            else if (!TALPrefs.IsLocaleValid(_UserPreferencesData.GetStringPreference(UserPreference.Locale), finalTargetAudienceBeforeNoBOMBytes))
            {
                _UserPreferencesData.SetStringPreference(UserPreference.Locale, TALPrefs.GetDefaultLocale(finalTargetAudienceBeforeNoBOMBytes));
                finalUTFBeforeNoBOMBytes = true;
            }

            if (UpdatePreferenceSelectionsBasedOnTargetAudience())
                finalUTFBeforeNoBOMBytes = true;
            // Saves at most once per construction, and not at all when no step changed anything.
            if (finalUTFBeforeNoBOMBytes)
            {
                SaveToOfficeSystem();
            }

            #region Initialize Private Variables
            // The pending copy starts absent, so the first access through PendingUpdatePreferences
            // clones the finished active data.
            PendingUpdatePreferences = null;
            _PendingPreferencesChanged = new UserPreferencesCollection();
            #endregion
        }

        /// <summary>
        /// Compares the stored document with the defaults for its validated target audience. When
        /// the version attributes differ, it replays each intermediate version in order. Upward, it
        /// applies defaults elements tagged above the stored version and not above the defaults
        /// version. Downward, it undoes stored elements tagged above the defaults version, newest
        /// first. It then stamps the defaults version. When the versions match, only a change in
        /// the defaults content hash marks the document for saving. Whenever saving is needed, it
        /// records the new hash and copies in missing preferences. It returns the incoming flag, or
        /// true.
        /// </summary>
        private bool UpgradeOrDowngradePreferences(TargetAudienceLocalePreferences TALPrefs, XmlDocument officeXmlDoc, int officeVersion,
            bool needToSave)
        {
            var officeData = new UserPreferencesData(officeXmlDoc);
            // SafeGetTargetAudience falls back to the selected audience, so a stored document with
            // an invalid audience still finds a defaults file.
            var defaultsXmlDoc = LoadUserPreferenceDefaults(SafeGetTargetAudience(officeData, TALPrefs));
            // Convert.ToInt32 throws on an empty or non-numeric version in the defaults file;
            // unlike the stored version, there is no fallback to 0.
            int defaultsVersion = Convert.ToInt32(defaultsXmlDoc.DocumentElement.GetAttribute("version"), CultureInfo.InvariantCulture);

            string newDefaultsHashString;
            // Hashes the whole defaults XML encoded as UTF-16. BitConverter writes the result as
            // hyphen-separated hex pairs, so any change to the loaded defaults content changes the
            // string.
            using (var sha = SHA256.Create())
            {                
                newDefaultsHashString = BitConverter.ToString(
                    sha.ComputeHash(Encoding.Unicode.GetBytes(defaultsXmlDoc.OuterXml)));
            }
            // Empty when the stored document has no hash yet. An empty string never equals a
            // computed hash, so matching versions still save the first time.
            string officeDefaultsHashString = officeXmlDoc.DocumentElement.GetAttribute("LastDefaultsHash")
                .ToString(CultureInfo.InvariantCulture);

            if (officeVersion != defaultsVersion)
            {
                // Example: stored 3 and defaults 6, with elements tagged 4, 5, 6 and 7 in the
                // defaults. Versions 4, 5 and 6 are applied in that order, 7 is skipped, and
                // Distinct makes each version run once however many elements carry it.
                if (officeVersion < defaultsVersion)
                {
                    var xDoc = XDocument.Parse(defaultsXmlDoc.OuterXml);
                    // Descendants excludes the root, so the root's own version never enters this
                    // list. The apply methods still skip the root by name because their XPath can
                    // match it.
                    foreach (var upgradeVersion in xDoc.Root.Descendants()
                        .Where(e => e.Attribute("version") != null 
                            && System.Convert.ToInt32(e.Attribute("version").Value, CultureInfo.InvariantCulture) > officeVersion 
                            && !(Convert.ToInt32(e.Attribute("version").Value, CultureInfo.InvariantCulture) > defaultsVersion))
                        .OrderBy(e => Convert.ToInt32(e.Attribute("version").Value, CultureInfo.InvariantCulture))
                        .Select(e => Convert.ToInt32(e.Attribute("version").Value, CultureInfo.InvariantCulture))
                        .Distinct()
                        .ToArray())

                    {
                        UpgradeOfficeSystemUserPreferences(officeXmlDoc, defaultsXmlDoc, upgradeVersion);
                    }
                }
                else if (officeVersion > defaultsVersion)
                {
                    // Downgrade scans the stored document, since only it holds elements from the
                    // newer versions. Reverse undoes the newest first; for example, stored 7 and
                    // defaults 5 undoes 7 and then 6.
                    var xDoc = XDocument.Parse(officeXmlDoc.OuterXml);
                    foreach (var upgradeVersion in xDoc.Root.Descendants()
                        .Where(e => e.Attribute("version") != null 
                            && System.Convert.ToInt32(e.Attribute("version").Value, CultureInfo.InvariantCulture) > defaultsVersion 
                            && !(Convert.ToInt32(e.Attribute("version").Value, CultureInfo.InvariantCulture) > officeVersion))
                        .OrderBy(e => Convert.ToInt32(e.Attribute("version").Value, CultureInfo.InvariantCulture))
                        .Select(e => Convert.ToInt32(e.Attribute("version").Value, CultureInfo.InvariantCulture))
                        .Distinct().Reverse()
                        .ToArray())
                    {
                        DowngradeOfficeSystemUserPreferences(officeXmlDoc, defaultsXmlDoc, upgradeVersion);
                    }
                }

                // Stamping the defaults version after the replay makes the next start see equal
                // versions and skip the replay.
                officeXmlDoc.DocumentElement.SetAttribute("version", defaultsVersion.ToString(CultureInfo.InvariantCulture));
                needToSave = true;
            }
            else if (officeDefaultsHashString.CompareTo(newDefaultsHashString) != 0)
            {
                // Same version but different defaults content: nothing is replayed, but the hash
                // update and the missing-preference fill below still run.
                needToSave = true;
            }

            if (needToSave)
            {
                // The new hash is written only when saving, so an unsaved run leaves the old hash
                // for the next comparison.
                officeXmlDoc.DocumentElement.SetAttribute("LastDefaultsHash", newDefaultsHashString);
                UpdateAnyMissingPreferences(officeXmlDoc, defaultsXmlDoc);
            }
            return needToSave;
        }

        /// <summary>
        /// Copies in every defaults element whose integer id is absent from the stored document,
        /// appending each as a direct child of the stored root wherever it sat in the defaults.
        /// Works on LINQ to XML copies and reloads the stored XmlDocument only when something was
        /// added. After a reload, XmlElement references taken earlier from officeXmlDoc no longer
        /// belong to its tree. Ids are parsed with Convert.ToInt32, so a non-numeric id throws.
        /// </summary>
        private void UpdateAnyMissingPreferences(XmlDocument officeXmlDoc, XmlDocument defaultsXmlDoc)
        {
            var defaultsXd = XDocument.Parse(defaultsXmlDoc.OuterXml);
            var officeXd = XDocument.Parse(officeXmlDoc.OuterXml);
            var officeNodes = officeXd.Root.Descendants()
                    .Where(e => e.Attribute("id") != null)
                    .Select(e => Convert.ToInt32(e.Attribute("id").Value, CultureInfo.InvariantCulture))
                    .ToList<int>();
            var extraOfficeNodes = defaultsXd.Root.Descendants()
                    .Where(e => e.Attribute("id") != null
                            && !officeNodes.Contains(Convert.ToInt32(e.Attribute("id").Value, CultureInfo.InvariantCulture)))
                    .ToArray();
            var extraCount = extraOfficeNodes.Count();

            if (extraCount > 0)
            {
                foreach (var e in extraOfficeNodes)
                {
                    // new XElement(e) copies the element and its subtree, leaving the parsed
                    // defaults tree unchanged.
                    officeXd.Root.Add(new XElement( e ));
                }
                officeXmlDoc.LoadXml(officeXd.ToString());
            }
        }

        /// <summary>
        /// Applies one version step from the defaults, handling each defaults element tagged with
        /// exactly this version. Elements under a Commands node are operations on the stored
        /// preference named by prefid, and each is then copied into the stored Commands node so a
        /// later downgrade can find and undo it. Any other element is a preference. An existing
        /// stored preference with the same id takes the defaults' version and children; a missing
        /// one is appended to the stored root.
        /// </summary>
        private void UpgradeOfficeSystemUserPreferences(XmlDocument officeXmlDoc, XmlDocument defaultsXmlDoc, int upgradeVersion)
        {
            // Are we missing new OfficeSystem preference or preference options?
            XPathNavigator defaultsXpNav = defaultsXmlDoc.CreateNavigator();

            // Find all user pref nodes where version = specified upgradeVersion
            var xpathSelectVerAttr = string.Format(CultureInfo.InvariantCulture, "//*[@version='{0}']",
                                                   upgradeVersion.ToString(CultureInfo.InvariantCulture));
            // Matches on the attribute's string value, so version 7 matches version="7" but not
            // "07".
            XPathNodeIterator defaultsNodeIter = defaultsXpNav.Select(xpathSelectVerAttr);

            XPathNavigator officeXpNav = officeXmlDoc.CreateNavigator();
            while (defaultsNodeIter.MoveNext())
            {
                // The navigator was created from an XmlDocument, so UnderlyingObject is the live
                // element in the defaults document.
                var defaultsElement = (XmlElement) defaultsNodeIter.Current.UnderlyingObject;
                // The root element carries a version attribute as well and must not be treated as
                // a preference.
                if (defaultsElement.Name == "PFSNETUserPreferences")
                    continue;

                // If we have a Command element add it's operation to the officeXmlDoc
                if (defaultsElement.ParentNode.Name == "Commands")
                {
                    // A command whose target preference is not in the stored document is not
                    // applied, but it is still recorded in Commands.
                    string prefid = defaultsElement.Attributes["prefid"].Value;
                    var xpathSelectPref = string.Format(CultureInfo.InvariantCulture, "//*[@id='{0}']", prefid);
                    XPathNodeIterator prefExistsInOffice = officeXpNav.Select(xpathSelectPref);
                    if (prefExistsInOffice.MoveNext())
                    {
                        var officeElement = (XmlElement) prefExistsInOffice.Current.UnderlyingObject;
                        switch (defaultsElement.Name)
                        {
                            // Deprecate removes the stored preference element entirely.
                            case "Deprecate":
                                officeElement.ParentNode.RemoveChild(officeElement);
                                break;
                            // Copies the value attribute from the defaults preference with the
                            // same id.
                            case "ResetToDefault":
                                ResetToDefault(defaultsXpNav, xpathSelectPref, officeElement);
                                break;
                            // If the option being removed is the current selection, the selection
                            // first reverts to the default. Then the first child option carrying
                            // that value is removed, if there is one.
                            case "RemoveOption":
                                string valueToRemove = defaultsElement.Attributes["valueToRemove"].Value;
                                if (string.Equals((officeElement).Attributes["value"].Value, valueToRemove))
                                {
                                    ResetToDefault(defaultsXpNav, xpathSelectPref, officeElement);
                                }

                                var removed = officeElement.ChildNodes
                                    .Cast<XmlNode>()
                                    .FirstOrDefault(node => String.Equals(
                                        node.Attributes["value"].Value, valueToRemove));
                                if (removed != null)
                                 {
                                     officeElement.RemoveChild(removed);
                                 }
                                break;
                            case "AddOption":
                                // AddOption copies the new option from the defaults preference
                                // into the stored preference, and raises the stored preference's
                                // version to the command's version when it is lower.
                                string preferenceId = defaultsElement.Attributes["prefid"].Value;
                                string valueToAdd = defaultsElement.Attributes["valueToAdd"].Value;
                                string upgradeVersion0 = defaultsElement.Attributes["version"].Value;
                                XmlNode upgradeElement = null;
                                var xpathSelectPref2 = string.Format(CultureInfo.InvariantCulture, "//*[@id='{0}']", preferenceId.ToString(CultureInfo.InvariantCulture));
                                XPathNodeIterator defaultsPrefExists2 = defaultsXpNav.Select(xpathSelectPref2);
                                if (defaultsPrefExists2.MoveNext())
                                {
                                    var defaultsElement2 = (XmlElement)defaultsPrefExists2.Current.UnderlyingObject;
                                    // For prefid 11 with value 18, the option is located by its
                                    // FittingFormula attribute instead of by value.
                                    if (preferenceId == "11" && valueToAdd == "18")
                                    {
                                        upgradeElement = defaultsElement2.ChildNodes
                                            .Cast<XmlNode>().First(node => String.Equals(
                                            node.Attributes["FittingFormula"].Value, 
                                            "PFS_UI_Shell_UserPreferencesXML_FittingFormula_NALNL2"));
                                    }
                                    else
                                    {
                                        try
                                        {
                                            upgradeElement = defaultsElement2.ChildNodes
                                                .Cast<XmlNode>().First(node => String.Equals(
                                                node.Attributes["value"].Value, valueToAdd));
                                        }
                                        catch (System.NullReferenceException ex)
                                        {
                                            BasicLogManager.GetLogger(GetType()).Error(
                                                string.Format(CultureInfo.InvariantCulture,
                                                    "Found command to upgrade AddOption with value {0} to preference {1}, but no option with value {0} exists for preference {1}",
                                                    valueToAdd, preferenceId), ex);
                                            throw ex;
                                        }
                                    }
                                }

                                // prefid and preferenceId are read from the same prefid attribute,
                                // so this finds the same stored preference as the command's
                                // target.
                                var officeExists2 = officeXpNav.Select(string.Format(CultureInfo.InvariantCulture,
                                    "//*[@id='{0}']", prefid));
                                if (officeExists2.MoveNext())
                                {
                                    var officeUpgradeElement =
                                        (XmlElement) officeExists2.Current.UnderlyingObject;
                                    // DuplicateElement rebuilds the option inside the stored
                                    // document, because a node owned by the defaults document
                                    // cannot be appended there directly.
                                    officeUpgradeElement.AppendChild(DuplicateElement(officeXmlDoc, (XmlElement)upgradeElement));
                                    // Example: stored version 5 and command version 7 gives the
                                    // stored preference version 7; a stored 8 stays 8.
                                    if (int.Parse(officeUpgradeElement.Attributes["version"].Value, System.Globalization.CultureInfo.InvariantCulture) < int.Parse(upgradeVersion0, System.Globalization.CultureInfo.InvariantCulture))
                                    {
                                        officeUpgradeElement.SetAttribute("version", upgradeVersion0);
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    // Every command is recorded, applied or not, so
                    // DowngradeOfficeSystemUserPreferences can select it by version later.
                    AddElementToCommandsNode(officeXmlDoc, defaultsElement);
                }
                else
                {
                    // Plain preference element: it is matched against the stored document by its
                    // id attribute.
                    string prefid = defaultsElement.Attributes["id"].Value;
                    XPathNodeIterator officeMatch = officeXpNav.Select(string.Format(CultureInfo.InvariantCulture,
                                                                              "//*[@id='{0}']",
                                                                              prefid));
                    if (officeMatch.MoveNext())
                    {
                        var officeElement = (XmlElement) officeMatch.Current.UnderlyingObject;
                        // The value is checked only when the defaults preference has option
                        // children and a value attribute. For example, with options 1 to 3, a
                        // stored value 4 becomes the defaults' value and a stored value 2 is kept.
                        if (defaultsElement.ChildNodes.Count > 0)
                        {
                            if (defaultsElement.Attributes["value"] != null)
                            {
                                bool found = false;
                                string officeValue = officeElement.Attributes["value"].Value;
                                foreach (XmlElement child in defaultsElement.ChildNodes)
                                {
                                    if (officeValue == child.Attributes["value"].Value)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                    officeElement.Attributes["value"].Value = defaultsElement.Attributes["value"].Value;
                            }
                        }
                        // Version and children are taken from the defaults whether or not the
                        // value changed, which replaces the stored option list.
                        officeElement.Attributes["version"].Value = defaultsElement.Attributes["version"].Value;
                        officeElement.InnerXml = defaultsElement.InnerXml;
                    }
                    else
                    {
                        // A preference new in this version is appended to the stored root.
                        officeXmlDoc.DocumentElement.AppendChild(DuplicateElement(officeXmlDoc, defaultsElement));
                    }
                   
                }
            }
        }

        /// <summary>
        /// Finds the defaults element with the XPath and copies its value attribute onto the stored
        /// element; with no match in the defaults, the stored element is left as it is.
        /// GetAttribute returns an empty string when the defaults element has no value, and that
        /// empty value is then written.
        /// </summary>
        private static void ResetToDefault(XPathNavigator defaultsXpNav, string xpathSelectPref, XmlElement officeElement)
        {
            XPathNodeIterator defaultsPrefExists = defaultsXpNav.Select(xpathSelectPref);
            if (defaultsPrefExists.MoveNext())
            {
                var defaultsElement = (XmlElement) defaultsPrefExists.Current.UnderlyingObject;
                officeElement.SetAttribute("value", defaultsElement.GetAttribute("value"));
            }
        }

        /// <summary>
        /// Builds a copy owned by destXmlDoc from the source's name, each attribute's name and
        /// value, and its inner XML re-parsed in the destination. This lets an element move between
        /// the defaults and stored documents.
        /// </summary>
        private XmlElement DuplicateElement(XmlDocument destXmlDoc, XmlElement sourceElement)
        {
            XmlElement destElement = destXmlDoc.CreateElement(sourceElement.Name);
            foreach (XmlAttribute sourceAttr in sourceElement.Attributes)
            {
                XmlAttribute attr = destXmlDoc.CreateAttribute(sourceAttr.Name);
                attr.Value = sourceAttr.Value;
                destElement.Attributes.Append(attr);
            }
            destElement.InnerXml = sourceElement.InnerXml;
            return destElement;
        }

        /// <summary>
        /// Appends a copy of the element to the first Commands element anywhere in the document,
        /// creating one under the root when none exists.
        /// </summary>
        private void AddElementToCommandsNode(XmlDocument destXmlDoc, XmlElement sourceElement)
        {
            var destNav = destXmlDoc.CreateNavigator();
            string xpath = @"//Commands";

            XPathNodeIterator destIter = destNav.Select(xpath);
            XmlElement retVal = null;
            if (destIter.MoveNext())
            {
                retVal = (XmlElement)destIter.Current.UnderlyingObject;
            }
            if (retVal == null)
            {
                retVal = destXmlDoc.CreateElement("Commands");
                destXmlDoc.DocumentElement.AppendChild(retVal);
            }

            retVal.AppendChild(DuplicateElement(destXmlDoc, sourceElement));
        }

        /// <summary>
        /// Undoes one version step using the stored document's own elements tagged with that
        /// version. A recorded command is reversed against the defaults: Deprecate re-adds the
        /// preference, RemoveOption restores the option, and AddOption removes the added option;
        /// the command element is then dropped. A preference tagged with this version reverts to
        /// the defaults' version and children when the defaults know its id, and is removed when
        /// they do not.
        /// </summary>
        private void DowngradeOfficeSystemUserPreferences(XmlDocument officeXmlDoc, XmlDocument defaultsXmlDoc, int downgradeVersion)
        {
            // Are we missing new OfficeSystem preference or preference options?
            XPathNavigator officeXpNav = officeXmlDoc.CreateNavigator();

            // Find all user pref nodes where version = specified downgradeVersion
            var xpathSelectVerAttr = string.Format(CultureInfo.InvariantCulture, "//*[@version='{0}']",
                                                   downgradeVersion.ToString(CultureInfo.InvariantCulture));
            XPathNodeIterator officeNodeIter = officeXpNav.Select(xpathSelectVerAttr);
            
            // create to remove them later
            // don't modify the collection while you're iterating over it
            var nodesToRemove = new Hashtable();
            
            XPathNavigator defaultsXpNav = defaultsXmlDoc.CreateNavigator();
            while (officeNodeIter.MoveNext())
            {
                var officeElement = (XmlElement) officeNodeIter.Current.UnderlyingObject;
                // The root element carries a version attribute and is never removed or reverted
                // here.
                if (officeElement.Name == "PFSNETUserPreferences")
                    continue;

                if (officeElement.ParentNode.Name == "Commands")
                {
                    string prefid = officeElement.Attributes["prefid"].Value;
                    var xpathSelectPref = string.Format(CultureInfo.InvariantCulture, "//*[@id='{0}']", prefid);
                    // Looked up in the defaults, which describe the preference as it was before
                    // the command was applied.
                    XPathNodeIterator officePrefExists = defaultsXpNav.Select(xpathSelectPref);
                    var xpathSelectPref2 = string.Format(CultureInfo.InvariantCulture, "//*[@id='{0}']", prefid);
                    if (officePrefExists.MoveNext())
                    {
                        var defaultsElement = (XmlElement) officePrefExists.Current.UnderlyingObject;
                        // Re-adds the whole defaults preference to the stored root, since the
                        // upgrade removed it.
                        if (officeElement.Name == "Deprecate")
                        {
                            // need to reinsert deprecated element
                            officeXmlDoc.DocumentElement.AppendChild(DuplicateElement(officeXmlDoc, defaultsElement));
                        }

                        if (officeElement.Name == "RemoveOption")
                        {
                            // need to reinsert removed option
                            string valueToAdd = officeElement.Attributes["valueToRemove"].Value;
                            //iterate through all childNodes, if it's there add it to the sourceDoc
                            var added = defaultsElement.ChildNodes
                                .Cast<XmlNode>()
                                .FirstOrDefault(node => String.Equals(
                                    node.Attributes["value"].Value, valueToAdd));
                            // The option is restored only if the defaults list it. It is appended
                            // to the stored preference with the same id, when that preference
                            // exists.
                            if (added != null)
                            {
                                var officeOptionPrefExists = officeXpNav.Select(string.Format(CultureInfo.InvariantCulture,
                                    "//*[@id='{0}']", prefid));
                                if (officeOptionPrefExists.MoveNext())
                                {
                                    var officeOptionPrefElement =
                                        (XmlElement) officeOptionPrefExists.Current.UnderlyingObject;
                                    officeOptionPrefElement.AppendChild(DuplicateElement(officeXmlDoc, (XmlElement) added));
                                }
                            }
                        }

                        if (officeElement.Name == "AddOption")
                        {
                            string preferenceId = officeElement.Attributes["prefid"].Value;
                            string valueToRemove = officeElement.Attributes["valueToAdd"].Value;
                            string downgradeVersion0 = officeElement.Attributes["version"].Value;

                            // Proceeds only when the version on the element two levels above the
                            // command, the parent of the Commands node, is lower than the
                            // command's version. Otherwise the added option is left in place.
                            if (int.Parse(officeElement.ParentNode.ParentNode.Attributes["version"].Value, System.Globalization.CultureInfo.InvariantCulture) < int.Parse(downgradeVersion0, System.Globalization.CultureInfo.InvariantCulture))
                            {
                                XmlNode downgradeElement = null;
                                XmlElement officeUpgradeElement = null;
                                var xpathSelectPref3 = string.Format(CultureInfo.InvariantCulture, "//*[@id='{0}']", preferenceId.ToString(CultureInfo.InvariantCulture));
                                XPathNodeIterator officePrefExists3 = officeXpNav.Select(xpathSelectPref3);
                                if (officePrefExists3.MoveNext())
                                {
                                    officeUpgradeElement =
                                        (XmlElement)officePrefExists3.Current.UnderlyingObject;
                                    downgradeElement = officeUpgradeElement.ChildNodes
                                        .Cast<XmlNode>()
                                        .FirstOrDefault(node => String.Equals(
                                            node.Attributes["value"].Value, valueToRemove));
                                }

                                // If the option being removed is the current selection, the
                                // selection first reverts to the defaults' value.
                                if (string.Equals(officeUpgradeElement.Attributes["value"].Value, valueToRemove))
                                {
                                    ResetToDefault(defaultsXpNav, xpathSelectPref2, officeUpgradeElement);
                                }

                                // When no option matches by value, prefid 11 with value 18 falls
                                // back to matching on FittingFormula, as the upgrade does. Any
                                // other miss is logged and thrown as an ArgumentException.
                                if (downgradeElement != null)
                                { 
                                    officeUpgradeElement.RemoveChild(downgradeElement);
                                }
                                else if (preferenceId == "11" && valueToRemove == "18")
                                {
                                    downgradeElement = officeUpgradeElement.ChildNodes
                                            .Cast<XmlNode>().First(node => String.Equals(
                                            node.Attributes["FittingFormula"].Value,
                                            "PFS_UI_Shell_UserPreferencesXML_FittingFormula_NALNL2"));
                                    officeUpgradeElement.RemoveChild(downgradeElement);
                                }
                                else
                                {
                                    ArgumentException ex = new ArgumentException(
                                        string.Format(CultureInfo.InvariantCulture,
                                                      "Found command to downgrade AddOption with value {0} to preference {1}, but no option with value {0} exists for preference {1}",
                                                      valueToRemove, preferenceId));
                                    BasicLogManager.GetLogger(GetType()).Error("", ex);
                                    throw ex;
                                }
                            }
                        }
                    }
                    
                    // I can't modify the collection while I'm iterating over it
                    nodesToRemove.Add(officeElement, officeElement.ParentNode); 
                }
                else
                {
                    // A plain preference tagged with this version is looked up in the defaults by
                    // its id.
                    var xpathSelectPref = string.Format(CultureInfo.InvariantCulture, "//*[@id='{0}']",
                                                        officeElement.Attributes["id"].Value);
                    XPathNodeIterator prefExistsInDefaults = defaultsXpNav.Select(xpathSelectPref);
                    if (prefExistsInDefaults.MoveNext())
                    {
                        var defaultsElement = (XmlElement) prefExistsInDefaults.Current.UnderlyingObject;
                        // Same value repair as in the upgrade: the stored value is kept only if it
                        // is among the defaults' options.
                        if (defaultsElement.ChildNodes.Count > 0)
                        {
                            if (defaultsElement.Attributes["value"] != null)
                            {
                                bool found = false;
                                string officeValue = officeElement.Attributes["value"].Value;
                                foreach (XmlElement child in defaultsElement.ChildNodes)
                                {
                                    if (officeValue == child.Attributes["value"].Value)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                    officeElement.Attributes["value"].Value = defaultsElement.Attributes["value"].Value;
                            }
                        }
                        // Version and children revert to the defaults', dropping options that only
                        // the newer version had.
                        officeElement.Attributes["version"].Value = defaultsElement.Attributes["version"].Value;
                        officeElement.InnerXml = defaultsElement.InnerXml;
                    }
                    else
                    {
                        // I can't modify the collection while I'm iterating over it
                        nodesToRemove.Add(officeElement, officeElement.ParentNode); 
                    }
                }
            }
            // Detached after iteration ends; the Hashtable's enumeration order is not defined.
            foreach (DictionaryEntry nodeToRemovePair in nodesToRemove)
            {
                ((XmlNode) nodeToRemovePair.Value).RemoveChild((XmlNode) nodeToRemovePair.Key);
            }
        }

        private bool UpdatePreferenceSelectionsBasedOnTargetAudience()
        {
            var changed = false;

            return changed;
        }

        #region EventHandling
        /// <summary>
        /// Add and remove go through WeakMulticastDelegate on the field named in the attribute, not
        /// through a compiler-generated backing field.
        /// </summary>
        [WeakEvent("_UserPreferenceChanged")]
        public event UserPreferenceChangedEventHandler UserPreferenceChanged
        {
            add
            {
                WeakMulticastDelegate<UserPreferenceChangedEventHandler>.Add(ref _UserPreferenceChanged,
                                                                                              value);
            }
            remove
            {
                WeakMulticastDelegate<UserPreferenceChangedEventHandler>.Remove(ref _UserPreferenceChanged,
                                                                                                 value);
            }
        }

        /// <summary>
        /// Called once per changed preference from SetPreferences, between the start and end
        /// events.
        /// </summary>
        private void FireUserPreferenceChangedEvent(UserPreference changedPreference)
        {
            if (_UserPreferenceChanged != null)
            {
                _UserPreferenceChanged.Invoke(changedPreference);
            }
        }

        [WeakEvent("_StartUserPreferencesChanged")]
        public event StartUserPreferencesChangedEventHandler StartUserPreferencesChanged
        {
            add
            {
                WeakMulticastDelegate<StartUserPreferencesChangedEventHandler>.Add(ref _StartUserPreferencesChanged,
                                                                                              value);
            }
            remove
            {
                WeakMulticastDelegate<StartUserPreferencesChangedEventHandler>.Remove(ref _StartUserPreferencesChanged,
                                                                                                 value);
            }
        }

        /// <summary>
        /// Fired from SetPreferences after the new data is saved and before any per-preference
        /// event.
        /// </summary>
        private void FireStartUserPreferencesChangedEvent()
        {
            if (_StartUserPreferencesChanged != null)
            {
                _StartUserPreferencesChanged.Invoke();
            }
        }

        [WeakEvent("_EndUserPreferencesChanged")]
        public event EndUserPreferencesChangedEventHandler EndUserPreferencesChanged
        {
            add
            {
                WeakMulticastDelegate<EndUserPreferencesChangedEventHandler>.Add(ref _EndUserPreferencesChanged,
                                                                                              value);
            }
            remove
            {
                WeakMulticastDelegate<EndUserPreferencesChangedEventHandler>.Remove(ref _EndUserPreferencesChanged,
                                                                                                 value);
            }
        }

        /// <summary>
        /// Fired from SetPreferences after the last per-preference event.
        /// </summary>
        private void FireEndUserPreferencesChangedEvent()
        {
            if (_EndUserPreferencesChanged != null)
            {
                _EndUserPreferencesChanged.Invoke();
            }
        }

        /// <summary>
        /// Static event raised only from the constructor; handlers answer by setting properties on
        /// the args.
        /// </summary>
        [WeakEvent("_targetAudiencePreferenceMissing")]
        public static event EventHandler<MissingTargetAudienceEventArgs> TargetAudiencePreferenceMissing
        {
            add
            {
                WeakMulticastDelegate<EventHandler<MissingTargetAudienceEventArgs>>.Add(
                    ref _targetAudiencePreferenceMissing, value);
            }
            remove
            {
                WeakMulticastDelegate<EventHandler<MissingTargetAudienceEventArgs>>.Remove(
                    ref _targetAudiencePreferenceMissing, value);
            }
        }

        /// <summary>
        /// Passes this manager as sender while it is still being constructed, so handlers should
        /// use only the args.
        /// </summary>
        private void FireTargetAudiencePreferenceMissing(MissingTargetAudienceEventArgs eventArgs)
        {
            if (_targetAudiencePreferenceMissing != null)
            {
                _targetAudiencePreferenceMissing.Invoke(this, eventArgs);
            }
        }
        #endregion EventHandling
        #region Value Retrieval
        /// <summary>
        /// Maps a PreferenceSource to a data object. Pending goes through the property, so asking
        /// for it creates the pending copy if none exists. Any other enum value throws
        /// ArgumentException.
        /// </summary>
        private UserPreferencesData GetSource(PreferenceSource source)
        {
            UserPreferencesData data;
            switch (source)
            {
                case PreferenceSource.Active:
                    data = _UserPreferencesData;
                    break;
                case PreferenceSource.Pending:
                    data = PendingUpdatePreferences;
                    break;
                default:
                    throw new ArgumentException("'source'");
            }
            return data;
        }


        /// <summary>
        /// The one-argument getters always read the active data, never the pending copy.
        /// </summary>
        public int GetIntPreference(UserPreference preference)
            => _UserPreferencesData.GetIntPreference(preference);

        public bool GetBoolPreference(UserPreference preference)
            => _UserPreferencesData.GetBoolPreference(preference);

        public string GetStringPreference(UserPreference preference)
            => _UserPreferencesData.GetStringPreference(preference);

        public string GetXmlPreference(UserPreference preference)
            => _UserPreferencesData.GetOuterXmlPreference(preference);

        /// <summary>
        /// Loads the preference's outer XML into a new DataSet, letting ReadXml infer the schema
        /// from the content.
        /// </summary>
        public DataSet GetDatasetPreference(UserPreference preference)
        {
            var sr = new StringReader(GetXmlPreference(preference));
            var dataset = new DataSet();
            dataset.ReadXml(sr);
            return dataset;
        }

        public int GetIntPreference(PreferenceSource source, UserPreference preference)
            => GetSource(source).GetIntPreference(preference);

        public bool GetBoolPreference(PreferenceSource source, UserPreference preference)
            => GetSource(source).GetBoolPreference(preference);

        public string GetStringPreference(PreferenceSource source, UserPreference preference)
            => GetSource(source).GetStringPreference(preference);

        public string GetXmlPreference(PreferenceSource source, UserPreference preference)
            => GetSource(source).GetOuterXmlPreference(preference);

        /// <summary>
        /// Same as the one-argument overload, but the XML comes from the chosen copy.
        /// </summary>
        public DataSet GetDatasetPreference(PreferenceSource source, UserPreference preference)
        {
            var sr = new StringReader(GetXmlPreference(source, preference));
            var dataset = new DataSet();
            dataset.ReadXml(sr);
            return dataset;
        }
        #endregion Value Retrieval
        #region Value Setting
        /// <summary>
        /// Writes go only to the pending copy. The preference is recorded once, and only when
        /// SetIntPreference returns true. Nothing is saved or announced until CommitPendingUpdates.
        /// </summary>
        public void SetPendingIntPreference(UserPreference preference, int newValue)
        {
            if (PendingUpdatePreferences.SetIntPreference(preference, newValue))
            {
                if (!_PendingPreferencesChanged.Contains(preference))
                {
                    _PendingPreferencesChanged.Add(preference);
                }
            }
        }

        /// <summary>
        /// Same recording rule as SetPendingIntPreference, for bool values.
        /// </summary>
        public void SetPendingBoolPreference(UserPreference preference, bool newValue)
        {
            if (PendingUpdatePreferences.SetBoolPreference(preference, newValue))
            {
                if (!_PendingPreferencesChanged.Contains(preference))
                {
                    _PendingPreferencesChanged.Add(preference);
                }
            }
        }

        /// <summary>
        /// Same recording rule as SetPendingIntPreference, for string values.
        /// </summary>
        public void SetPendingStringPreference(UserPreference preference, string newValue)
        {
            if (PendingUpdatePreferences.SetStringPreference(preference, newValue))
            {
                if (!_PendingPreferencesChanged.Contains(preference))
                {
                    _PendingPreferencesChanged.Add(preference);
                }
            }
        }

        /// <summary>
        /// Takes a whole element as text and stores only its inner XML. The first node read must be
        /// that element; ReadInnerXml returns its content, and the remaining nodes are read and
        /// discarded. For example, "&lt;Pref&gt;&lt;a/&gt;&lt;/Pref&gt;" stores "&lt;a/&gt;". Input
        /// with no nodes throws ArgumentException, and malformed XML surfaces as XmlException.
        /// </summary>
        public void SetPendingXmlPreference(UserPreference preference, string newXml)
        {
            try
            {
                // Fragment context with no name table or namespace manager and an empty xml:lang.
                var context = new XmlParserContext(null, null, "", XmlSpace.None);
                var settings = new XmlReaderSettings();
                var xmlReader =
                    XmlReader.Create(
                        new StringReader(newXml),
                        settings, context);

                string innerXmlToSet;

                if (xmlReader.Read())
                {
                    innerXmlToSet = xmlReader.ReadInnerXml();

                    while (xmlReader.Read())
                    {
                        // Read any junk off at the end of the document.
                        // This needs to happen to avoid XML syntax errors.
                        xmlReader.NodeType.ToString();
                    }
                }
                else
                {
                    throw new ArgumentException("Invalid XML passed");
                }

                if (PendingUpdatePreferences.SetInnerXmlPreference(preference, innerXmlToSet))
                {
                    if (!_PendingPreferencesChanged.Contains(preference))
                    {
                        _PendingPreferencesChanged.Add(preference);
                    }
                }
            }
            catch (XmlException)
            {
                throw;
            }
        }
        #endregion Value Setting
        /// <summary>
        /// Does anything only when something was recorded. It makes the pending copy the new active
        /// data, saves it and fires the events, then clears the list; the pending copy itself is
        /// kept for further edits. On failure, the error is logged and, unless swallowed, rethrown
        /// wrapped, and the list keeps its entries.
        /// </summary>
        public void CommitPendingUpdates(bool swallowExceptionsFromOfficeSystem)
        {
            try
            {
                if (_PendingPreferencesChanged.Count > 0)
                {
                    SetPreferences(PendingUpdatePreferences, _PendingPreferencesChanged);
                    _PendingPreferencesChanged.Clear();
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Info("Error saving user preferences", ex);
                if (!swallowExceptionsFromOfficeSystem)
                    throw new Exception("Error saving user preferences", ex);
            }
        }

        /// <summary>
        /// Dropping the pending copy means the next access clones the current active data again.
        /// </summary>
        public void AbandonPendingUpdates()
        {
            PendingUpdatePreferences = null;
            _PendingPreferencesChanged.Clear();
        }

        /// <summary>
        /// Resets every preference to the defaults for the current target audience while keeping
        /// region, country, target audience and locale. Pending edits are abandoned first, and the
        /// result is saved and announced through SetPreferences.
        /// </summary>
        public void RestoreToDefaults()
        {
            AbandonPendingUpdates();

            // We need to preserve the region, country, target audience and locale of the preferences when 
            // resetting the preferences to default values
            var regionSelectedValue = _UserPreferencesData.GetStringPreference(UserPreference.Region);
            var countrySelectedValue = _UserPreferencesData.GetStringPreference(UserPreference.Country);
            var talSelectedValue = _UserPreferencesData.GetStringPreference(UserPreference.TargetAudience);
            var localeSelectedValue = _UserPreferencesData.GetStringPreference(UserPreference.Locale);

            // GetUserPreferenceDefaultsFilename throws FileNotFoundException when the current
            // audience has no defaults file, and the active data is then left unchanged.
            var prefData = new UserPreferencesData(LoadUserPreferenceDefaults(talSelectedValue));
            prefData.SetStringPreference(UserPreference.Region, regionSelectedValue);
            prefData.SetStringPreference(UserPreference.Country, countrySelectedValue);
            prefData.SetStringPreference(UserPreference.TargetAudience, talSelectedValue);
            prefData.SetStringPreference(UserPreference.Locale, localeSelectedValue);
            prefData.SetStringPreference(UserPreference.Country, countrySelectedValue);
            prefData.SetStringPreference(UserPreference.Region, regionSelectedValue);

            var prefsChanged = new UserPreferencesCollection();
            // Every enum member is listed, so one change event fires for each, whether or not its
            // value differed.
            foreach (UserPreference pref in Enum.GetValues(typeof(UserPreference)))
                prefsChanged.Add(pref);

            SetPreferences(prefData, prefsChanged);
        }

        /// <summary>
        /// The active data is serialized with ToString and re-parsed, so the service receives a
        /// separate XmlDocument.
        /// </summary>
        private void SaveToOfficeSystem()
        {
            var dataToSave = new XmlDocument();
            dataToSave.LoadXml(_UserPreferencesData.ToString());
            _UserPreferenceServices.SaveToOfficeSystem(dataToSave);
        }

        /// <summary>
        /// An empty collection returns before anything else happens. Otherwise the data is cloned
        /// into the active slot and saved before any event fires, so a save failure throws with no
        /// events raised and handlers see already-saved values.
        /// </summary>
        private void SetPreferences(UserPreferencesData preferencesData, UserPreferencesCollection preferencesChanged)
        {
            if (preferencesChanged.Count == 0)
            {
                return;
            }

            // The clone keeps the caller's object, such as the pending copy, from sharing state
            // with the active data.
            _UserPreferencesData = preferencesData.DeepClone();

            SaveToOfficeSystem();

            FireStartUserPreferencesChangedEvent();

            foreach (UserPreference changedPreference in preferencesChanged)
            {
                FireUserPreferenceChangedEvent(changedPreference);
            }

            FireEndUserPreferencesChangedEvent();
        }

        /// <summary>
        /// Returns the active data's serialized form, not the pending copy.
        /// </summary>
        public String GetUserPreferencesContent()
        {
            return _UserPreferencesData.ToString();
        }


        public static string GetUserPreferenceDefaultsFilename(string rootPath, string manufacturer, string targetAudience)
        {
            // Builds the root, then a manufacturer folder, then a fixed file-name prefix plus the
            // target audience and ".xml". For example, root "D", manufacturer "M" and audience "T"
            // give D\M\ followed by the prefix, "T" and ".xml". A missing file throws
            // FileNotFoundException carrying the path.
            var filename = Path.Combine(rootPath, manufacturer + @"\ProFit_" + targetAudience + ".xml");
            if (!File.Exists(filename))
                throw new FileNotFoundException(filename);
            return filename;
        }

        /// <summary>
        /// Instance overload that takes the root folder from the services object.
        /// </summary>
        public string GetUserPreferenceDefaultsFilename(string manufacturer, string targetAudience)
        {
            return GetUserPreferenceDefaultsFilename(_UserPreferenceServices.DefaultPreferencesFilesRootDirectory,
                                                      manufacturer, targetAudience);
        }

        /// <summary>
        /// XmlDocument.Load throws on malformed XML, so a bad defaults file stops the constructor
        /// or RestoreToDefaults.
        /// </summary>
        private XmlDocument LoadUserPreferenceDefaults(string targetAudience)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(GetUserPreferenceDefaultsFilename(_UserPreferenceServices.Manufacturer, targetAudience));
            return xmlDoc;
        }

        /// <summary>
        /// Reading problems do not escape. An invalid audience, or an exception while reading it,
        /// falls back to TALPrefs.SelectedTargetAudience; in the exception case, it is logged
        /// first.
        /// </summary>
        private string SafeGetTargetAudience(UserPreferencesData prefData, TargetAudienceLocalePreferences TALPrefs)
        {
            try
            {
                var ta = prefData.GetStringPreference(UserPreference.TargetAudience);
                if (!TALPrefs.IsTargetAudienceValid(ta))
                {
                    ta = TALPrefs.SelectedTargetAudience;
                }
                return ta;
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Info("Unable to get Target Audience", ex);
                return TALPrefs.SelectedTargetAudience;
            }
        }

        /// <summary>
        /// Lazy: the first access after construction or AbandonPendingUpdates clones the active
        /// data, and assigning null discards the copy.
        /// </summary>
        private UserPreferencesData PendingUpdatePreferences
        {
            get
            {
                if (_PendingUpdatePreferences == null)
                {
                    _PendingUpdatePreferences = _UserPreferencesData.DeepClone();
                }
                return _PendingUpdatePreferences;
            }
            set
            {
                _PendingUpdatePreferences = value;
            }
        }
    }
}
