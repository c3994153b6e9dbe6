/*
 * Exposes general user preferences as typed properties over UserPrefManager: each getter reads the
 * stored value for a UserPreference key, and each setter stages a pending value under the same key
 * through a SetPending call. A few members derive their values. The graphical view is also offered
 * as an enum and as a table of options. The voice language is resolved from a stored ID to a
 * VoiceLanguageData entry through a static lookup built once. SaveFastData is gated by the current
 * office system root. GetBestFitPreferences builds a fresh facade and bundles two values, and
 * GeneralTabUserPreferencesFacade derives from this class to add change events on the same keys.
 */
using System.Collections.Generic;
using System.Data;
using ProFit.Framework.Preferences.UserPreferences;
using PRINOZO.Common.ComponentFramework;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.Services.BestFit;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class GeneralAccessUserPreferencesFacade : CommonDelegateUserPreferencesFacade, ITargetAudienceLocaleProvider
    {
        /// <summary>
        /// Maps PlatformNeutralID to its voice language entry and is static, so every instance
        /// shares it; it is filled on the first VoiceLanguage read and never rebuilt, so later
        /// changes to NGDataUtils.VoiceLanguageDataCollection do not reach it.
        /// </summary>
        private static ReadOnlyDictionary<string, VoiceLanguageData> _voiceLanguageData;

        /// <summary>
        /// ID the VoiceLanguage getter falls back to when the stored ID has no match; an entry with
        /// exactly this PlatformNeutralID has to be in the voice language collection for that
        /// fallback lookup to find anything.
        /// </summary>
        public const string DefaultLanguageIdentifier = "English_Male";

        public bool DisplayThresholdsOnSplGraph
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DisplayThresholdsOnSplGraph); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DisplayThresholdsOnSplGraph, value); }
        }

        public bool DisplayShadingOnSplGraph
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DisplayShadingOnSplGraph); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DisplayShadingOnSplGraph, value); }
        }

        public int DefaultGraphicalView
        {
            get { return UserPrefManager.GetIntPreference(UserPreference.DefaultGraphicalView); }
            set { UserPrefManager.SetPendingIntPreference(UserPreference.DefaultGraphicalView, value); }
        }

        /// <summary>
        /// The cast does not check that the stored integer is a defined GraphicalViewType member,
        /// so an undefined number comes back as an unnamed enum value; the setter writes through
        /// DefaultGraphicalView, so both properties share one stored key.
        /// </summary>
        public GraphicalViewType DefaultGraphicalViewAsEnum
        {
            get { return (GraphicalViewType)DefaultGraphicalView; }
            set { DefaultGraphicalView = (int)value; }
        }
        /// <summary>
        /// Options come from the dataset stored under the DefaultGraphicalView key, not from the
        /// integer value of that preference.
        /// </summary>
        public System.Data.DataTable DefaultGraphicalViewOptions
        {
            get { return GetFilteredGraphicalViewOptions(); }
        }

        private System.Data.DataTable GetFilteredGraphicalViewOptions()
        {
            // Takes the table named "GraphicalView" from the dataset; DataTableCollection's string
            // indexer returns null when no table has that name, so callers receive null in that
            // case.
            return UserPrefManager.GetDatasetPreference(
                UserPreference.DefaultGraphicalView
                ).Tables["GraphicalView"];
        }

        public string Region
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.Region); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.Region, value); }
        }

        public string Country
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.Country); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.Country, value);}
        }

        public string TargetAudience
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.TargetAudience); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.TargetAudience, value); }
        }

        public bool IsTargetAudienceVA
        {
            // Exact, case-sensitive comparison with the stored preference, so "va" or " VA" give
            // false; OnDemandUserPreferencesFacade instead compares TranslationContext's audience
            // while ignoring case.
            get { return TargetAudience == "VA"; }
        }

        public string Locale
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.Locale); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.Locale, value); }
        }
        /// <summary>
        /// Synonymous with VoiceLanguage.PlatformNeutralID
        /// </summary>
        private string VoiceLanguageId
        {
            // Private, so VoiceLanguage is the way in from outside; VoiceLanguageChanged in
            // GeneralTabUserPreferencesFacade is keyed on the same VoiceLanguageGeneral
            // preference.
            get { return UserPrefManager.GetStringPreference(UserPreference.VoiceLanguageGeneral); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.VoiceLanguageGeneral, value); }
        }
        /// <summary>
        /// Resolves the stored ID to a full VoiceLanguageData entry, returning the
        /// DefaultLanguageIdentifier entry when the ID is not a key in the cache.
        /// </summary>
        public VoiceLanguageData VoiceLanguage
        {
            get
            {
                VoiceLanguageData voiceLanguageData;
                // Dictionary.Add throws ArgumentException when two entries in the collection share
                // a PlatformNeutralID, so IDs there must be unique for the first read to succeed.
                if (_voiceLanguageData == null)
                {
                    Dictionary<string, VoiceLanguageData> languageData = new Dictionary<string, VoiceLanguageData>();

                    foreach (VoiceLanguageData voiceLanguage in NGDataUtils.VoiceLanguageDataCollection)
                    {
                        languageData.Add(voiceLanguage.PlatformNeutralID, voiceLanguage);
                    }
                    _voiceLanguageData = new ReadOnlyDictionary<string, VoiceLanguageData>(languageData);
                }

                // On a miss, TryGetValue leaves voiceLanguageData at its default, whose ID differs
                // from the stored one, so the check below returns the fallback; for example, a
                // stored ID absent from the collection yields the entry keyed "English_Male".
                _voiceLanguageData.TryGetValue(VoiceLanguageId, out voiceLanguageData);

                //If the persisted value isn't found in the dictionary use the default value
                if (voiceLanguageData.PlatformNeutralID != VoiceLanguageId)
                    return _voiceLanguageData[DefaultLanguageIdentifier];

                return voiceLanguageData;
            }
            // Only the ID is persisted, and the getter rebuilds the entry from the cache, so
            // assigning an entry whose ID is not in the collection reads back as the default
            // language.
            set { VoiceLanguageId = value.PlatformNeutralID; }
        }

        public bool EnableRemoteCloudProgramming
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.RemoteCloudProgramming); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.RemoteCloudProgramming, value); }
        }

        public bool DefaultAutoOnOff
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DefaultAutoOnOff); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DefaultAutoOnOff, value); }
        }

        public bool DisplayLRRL
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.SupportLeftRaiseRightLowerUserControl); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.SupportLeftRaiseRightLowerUserControl, value); }
        }

        public bool DisplayDownUp
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.SupportDownUpUserControl); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.SupportDownUpUserControl, value); }
        }

        public bool DisplaySprinklerIncrease
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.SupportSprinklerIncreaseUserControl); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.SupportSprinklerIncreaseUserControl, value); }
        }

        public bool DisplayMaxOutputCurve
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.DisplayMaxOutputCurve); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.DisplayMaxOutputCurve, value); }
        }

        public bool LaunchMediaPlayerAutomatically
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.LaunchMediaPlayerAutomatically); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.LaunchMediaPlayerAutomatically, value); }
        }

        public bool MuteDevicesAutomatically
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.MuteDeviceAutomatically); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.MuteDeviceAutomatically, value); }
        }

        public bool ShowPatientNamesInToast
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.ShowPatientNamesInToast); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.ShowPatientNamesInToast, value); }
        }

        public string HearingAidLockCode
        {
            get { return UserPrefManager.GetStringPreference(UserPreference.HearingAidLockCode); }
            set { UserPrefManager.SetPendingStringPreference(UserPreference.HearingAidLockCode, value); }
        }

        public bool EnableOneWayMemoryLinking
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.OneWayMemoryLinking); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.OneWayMemoryLinking, value); }
        }

        public bool SaveFastData
        {
            // The && short-circuits: when the current root does not support fast data, the getter
            // returns false without reading the preference, while the setter still stages whatever
            // it is given, so setting true can read back as false.
            get { return OfficeSystemManager.CurrentRoot.SupportsFastData && UserPrefManager.GetBoolPreference(UserPreference.SaveFastData); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.SaveFastData, value); }
        }

        public bool ApplyAutoGainAdjust
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.ApplyAutoGainAdjust); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.ApplyAutoGainAdjust, value); }
        }

        public bool EnableHardwareAcceleration
        {
            get { return UserPrefManager.GetBoolPreference(UserPreference.EnableHardwareAcceleration); }
            set { UserPrefManager.SetPendingBoolPreference(UserPreference.EnableHardwareAcceleration, value); }
        }

        #region Compilations

        /// <summary>
        /// Package up BestFit preferences and return those.
        /// </summary>
        public static BestFitPreferences GetBestFitPreferences()
        {
            // Creates a new facade on every call and passes DefaultAutoOnOff and
            // ApplyAutoGainAdjust, in that argument order, to BestFitPreferences.
            GeneralAccessUserPreferencesFacade accessPrefs = new GeneralAccessUserPreferencesFacade();

            return new BestFitPreferences(accessPrefs.DefaultAutoOnOff, accessPrefs.ApplyAutoGainAdjust);
        }
        #endregion
    }
}
