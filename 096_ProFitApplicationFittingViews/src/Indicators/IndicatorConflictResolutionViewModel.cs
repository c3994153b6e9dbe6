/*
 * Builds and drives a dialog that shows where the right and left hearing aids disagree on
 * indicator settings, and lets the user pick one side whose settings resolve the conflicts. The
 * constructor wraps both virtual hearing aids in a BinauralConflictManager and calls
 * RefreshViewModel. RefreshViewModel groups the manager's conflicts into categories and turns each
 * category into display rows per side through GetItemList and its helpers. SelectCommand resolves
 * toward the chosen side, then either rebuilds the lists or closes. When the languages differ,
 * that check waits for the voice download manager's DownloadComplete event. Every close path
 * unsubscribes from that event before raising CloseCommandExecuted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution;
using PRINOZO.Resources;
using DORMEREX2StringKeys = PRINOZO.Resources.DORMEREX2StringKeys;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Exported as a non-shared part, so each import gets its own instance, its own conflict
    /// manager and its own DownloadComplete subscription.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IndicatorConflictResolutionViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Built once in the constructor from the right and left virtual hearing aids; it both
        /// reports the current indicator conflicts and applies the chosen side when resolving.
        /// </summary>
        private readonly BinauralConflictManager _binauralConflictManager;
        /// <summary>
        /// Kept so that FireCloseCommandExecuted can remove the DownloadComplete handler the
        /// constructor attached.
        /// </summary>
        private readonly VoiceIndicatorsDownloadManager _downloadManager;
        /// <summary>
        /// Created lazily by the CancelCommand getter and reused afterwards.
        /// </summary>
        private DelegateCommand _CancelCommand;
        /// <summary>
        /// Created lazily by the SelectCommand getter and reused afterwards.
        /// </summary>
        private DelegateCommand _SelectCommand;

        /// <summary>
        /// Rows for the right side, one Category per conflict category. It is replaced as a whole
        /// by RefreshViewModel, which raises the change notification itself because this setter
        /// does not.
        /// </summary>
        public List<Category> RightCategoryList { get; set; }

        /// <summary>
        /// Left-side counterpart of RightCategoryList, built from the same categories in the same
        /// order so the two lists line up entry for entry.
        /// </summary>
        public List<Category> LeftCategoryList { get; set; }

        /// <summary>
        /// Conflicts grouped by category for the current refresh. It is cleared and refilled by
        /// RefreshViewModel, and ExecuteSelect reads it to see whether a voice-language conflict is
        /// present.
        /// </summary>
        private readonly Dictionary<IndicatorConflicts, List<Conflict>> _indicatorConflictCategories = new Dictionary<IndicatorConflicts, List<Conflict>>();
        /// <summary>
        /// Sort keys for stimulus rows, lower first. Events missing here get 0 from TryGetValue and
        /// so sort ahead of LowBattery (1). Ties keep their incoming order because OrderBy is a
        /// stable sort.
        /// </summary>
        private readonly Dictionary<IndicatorEvent, int> stimulusOrderingDictionary = new Dictionary<IndicatorEvent, int>
        {
            { IndicatorEvent.LowBattery, 1 },
            { IndicatorEvent.PowerOn, 2 },
            { IndicatorEvent.VCMax, 3 },
            { IndicatorEvent.VCIncrease, 4 },
            { IndicatorEvent.VCProgrammed, 5 },
            { IndicatorEvent.VCSteps, 6 },
            { IndicatorEvent.VCDecrease, 7 },
            { IndicatorEvent.VCMin, 8 },
            { IndicatorEvent.TinnitusMax, 9 },
            { IndicatorEvent.TinnitusHome, 10 },
            { IndicatorEvent.TinnitusSteps, 11 },
            { IndicatorEvent.TinnitusMin, 12 },
            { IndicatorEvent.AccessoryStreamVolumeMax, 13 },
            { IndicatorEvent.AccessoryStreamVolumeSteps, 14 },
            { IndicatorEvent.AccessoryStreamVolumeMin, 15 },
            { IndicatorEvent.CrosStreamStart, 16 },
            { IndicatorEvent.CrosStreamStop, 17 },
            { IndicatorEvent.BalanceHome, 18 },
            { IndicatorEvent.BalanceMin, 19 },
            { IndicatorEvent.BalanceMax, 20 },
            { IndicatorEvent.BalanceSteps, 21 },
            { IndicatorEvent.MemoryChange, 22 }
        };

        /// <summary>
        /// Maps an indicator event to the string key for its row label. Used for stimulus rows
        /// without a preset and for speech/alert rows other than memory change.
        /// </summary>
        private readonly Dictionary<IndicatorEvent, ProFitStringKeys> _indicatorStringMappings = new Dictionary<IndicatorEvent, ProFitStringKeys>
        {
            { IndicatorEvent.LowBattery, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_BATTERY_INDICATOR__LOW_BATTERY },
            { IndicatorEvent.PowerOn, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_POWER_ON },
            { IndicatorEvent.MemoryChange, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_PROGRAM_CHANGE__MEMORY_CHANGE },
            { IndicatorEvent.Telephone, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_TELEPHONE_PROGRAM_ON },
            { IndicatorEvent.VCMax, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_VOLUME_CONTROL__MAXIMUM_VOLUME },
            { IndicatorEvent.VCIncrease, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_VOLUME_CONTROL__VOLUME_UP },
            { IndicatorEvent.VCProgrammed, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_VOLUME_CONTROL__VOLUME_PROGRAMMED },
            { IndicatorEvent.VCSteps, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_VOLUME_CONTROL__VOLUME_STEPS },
            { IndicatorEvent.VCDecrease, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_VOLUME_CONTROL__VOLUME_DOWN },
            { IndicatorEvent.VCMin, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_VOLUME_CONTROL__MINIMUM_VOLUME },
            { IndicatorEvent.SelfCheckPass, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_SELFCHECK__PASS },
            { IndicatorEvent.SelfCheckFail, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_SELFCHECK__FAIL },
            { IndicatorEvent.AppointmentReminder, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_APPOINTMEMT_REMINDER },
            { IndicatorEvent.T2Wake, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_T2_WAKE },
            { IndicatorEvent.CellPhone, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_CELLPHONE },
            { IndicatorEvent.GenericFail, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_GENERIC_FAIL },
            { IndicatorEvent.TinnitusHome, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_TINNIUTS__HOME },
            { IndicatorEvent.TinnitusMin, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_TINNIUTS__MIN },
            { IndicatorEvent.TinnitusMax, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_TINNIUTS__MAX },
            { IndicatorEvent.TinnitusSteps, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_TINNIUTS__STEPS },
            { IndicatorEvent.BalanceHome, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_BALANCE__HOME },
            { IndicatorEvent.BalanceMin, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_BALANCE__MIN },
            { IndicatorEvent.BalanceMax, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_BALANCE__MAX },
            { IndicatorEvent.BalanceSteps, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_BALANCE__STEPS },
            { IndicatorEvent.TruLink, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_TRULINK },
            { IndicatorEvent.AccessoryStreamStartStream, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_ACCESSORY_STREAMING_START },
            { IndicatorEvent.ComfortBoost, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_COMFORT_BOOST },
            { IndicatorEvent.AccessoryStreamVolumeMax, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_ACCESSORY_VOLUME_MAX },
            { IndicatorEvent.AccessoryStreamVolumeMin, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_ACCESSORY_VOLUME_MIN },
            { IndicatorEvent.AccessoryStreamVolumeSteps, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_ACCESSORY_VOLUME_STEPS },
            { IndicatorEvent.EmergencyManagementAlertSent, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_EMERGENCY_ALERT_SENT },
            { IndicatorEvent.EmergencyManagementAlertReceived, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_EMERGENCY_RECEIVE },
            { IndicatorEvent.EmergencyManagementAlertCanceled, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_INDICATOR_EMERGENCY_CANCEL },
            { IndicatorEvent.EmergencyManagementCommunicationFailure, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_EMERGENCY_COMMS_FAIL },
            { IndicatorEvent.PersonalAssistantReadyToAssist, ProFitStringKeys.ADJMV_OPTIONS_INDICATORS_PERSONAL_ASSISTANT_READY_FOR_ASSIST },
            { IndicatorEvent.PersonalAssistantCommunicationFailure, ProFitStringKeys.ADJMV_OPTIONS_INDICATORS_PERSONAL_ASSISTANT_COMMS_FAIL },
            { IndicatorEvent.TuningAssistantActivateODAT, ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_TUNING_ASSIST_ACTIV_ODAT }
        };

        /// <summary>
        /// Base construction must come first because Instruments, used just below, comes from the
        /// base view model.
        /// </summary>
        [ImportingConstructor]
        public IndicatorConflictResolutionViewModel(IFittingViewModelContext context, VoiceIndicatorsDownloadManager voiceDownloadManager)
            : base(context)
        {
            _downloadManager = voiceDownloadManager;
            // Needed because resolving a voice-language conflict may not finish right away. The
            // conflict check for that case runs from this handler instead of from ExecuteSelect.
            voiceDownloadManager.DownloadComplete += VoiceDownloadManager_DownloadComplete;

            // The manager takes the right aid first and the left aid second. Resolution later
            // passes a side converted with ToPrinozo, so it relies on this pairing.
            _binauralConflictManager = new BinauralConflictManager(Instruments[FittingSide.Right].VirtualHearingAid, Instruments[FittingSide.Left].VirtualHearingAid);
            // Fills both category lists before the view binds to them.
            RefreshViewModel();
        }

        /// <summary>
        /// Rebuilds both category lists from the manager's current conflicts. It is called at
        /// construction and again by CheckForConflictsAndClose whenever conflicts remain after a
        /// resolution.
        /// </summary>
        public void RefreshViewModel()
        {
            _indicatorConflictCategories.Clear();
            // Materialised once with ToList so the several Any/Where passes below all see the same
            // snapshot.
            var conflicts = _binauralConflictManager.GetIndicatorConflicts().ToList();
            var rightCategories = new List<Category>();
            var leftCategories = new List<Category>();

            //gather up the different conflict categories
            if (conflicts.Any(c => c.AdjustmentName == AdjustmentName.SpeechLanguage))
            {
                // The category key is added only when at least one matching conflict exists, so
                // empty categories never appear in either list.
                _indicatorConflictCategories.Add(IndicatorConflicts.VoiceLanguage, conflicts.Where(c => c.AdjustmentName == AdjustmentName.SpeechLanguage).ToList());
            }
            if (conflicts.Any(c => c.AdjustmentName == AdjustmentName.AutomaticLevelChangeEnabled))
            {
                _indicatorConflictCategories.Add(IndicatorConflicts.LevelDependancy, conflicts.Where(c => c.AdjustmentName == AdjustmentName.AutomaticLevelChangeEnabled).ToList());
            }
            if (conflicts.Any(c => c.AdjustmentName == AdjustmentName.IsLedEnabledAdjustment))
            {
                _indicatorConflictCategories.Add(IndicatorConflicts.VisualIndicators, conflicts.Where(c => c.AdjustmentName == AdjustmentName.IsLedEnabledAdjustment).ToList());
            }
            // Stimulus takes every IndicatorConflict except those on IndicatorsEventOptions; those
            // go to SpeechAlertTone instead. Conflicts of other types are left out of both groups.
            if (conflicts.OfType<IndicatorConflict>().Any(c => c.AdjustmentName != AdjustmentName.IndicatorsEventOptions))
            {
                _indicatorConflictCategories.Add(IndicatorConflicts.Stimulus, conflicts.Where(c => c is IndicatorConflict && c.AdjustmentName != AdjustmentName.IndicatorsEventOptions).ToList());
            }
            if (conflicts.OfType<IndicatorConflict>().Any(c => c.AdjustmentName == AdjustmentName.IndicatorsEventOptions))
            {
                _indicatorConflictCategories.Add(IndicatorConflicts.SpeechAlertTone, conflicts.Where(c => c is IndicatorConflict && c.AdjustmentName == AdjustmentName.IndicatorsEventOptions).ToList());
            }

            // Each category produces one right and one left Category with the same name. Only
            // ItemList differs, because it reads the values of that side's instrument.
            foreach (var conflictPair in _indicatorConflictCategories)
            {
                var rightCategory = new Category()
                {
                    CategoryEnumName = conflictPair.Key.ToString(),
                    CategoryName = GetCategoryName(conflictPair.Key),
                    ItemList = GetItemList(conflictPair.Key, conflictPair.Value, FittingSide.Right)
                };

                rightCategories.Add(rightCategory);

                var leftCategory = new Category()
                {
                    CategoryEnumName = conflictPair.Key.ToString(),
                    CategoryName = GetCategoryName(conflictPair.Key),
                    ItemList = GetItemList(conflictPair.Key, conflictPair.Value, FittingSide.Left)
                };

                leftCategories.Add(leftCategory);
            }

            RightCategoryList = rightCategories;
            LeftCategoryList = leftCategories;

            // An empty property name tells WPF bindings that all properties may have changed. That
            // is how the two list properties, whose setters raise nothing, reach the view.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Returns the translated header for a category, or an empty string for any category not
        /// handled here.
        /// </summary>
        public static string GetCategoryName(IndicatorConflicts indicatorConflictCategory)
        {
            switch (indicatorConflictCategory)
            {
                case IndicatorConflicts.VoiceLanguage:
                    return UITranslator.GetString(ProFitStringKeys.ADJMV_INDICATORS_CONFLICTS_CATEGORY_VOICE_LANGUAGE);
                case IndicatorConflicts.LevelDependancy:
                    return UITranslator.GetString(ProFitStringKeys.ADJMV_INDICATORS_CONFLICTS_CATEGORY_LEVEL_DEPENDENCY);
                case IndicatorConflicts.Stimulus:
                    return UITranslator.GetString(ProFitStringKeys.ADJMV_INDICATORS_CONFLICTS_CATEGORY_STIMULUS);
                case IndicatorConflicts.SpeechAlertTone:
                    return UITranslator.GetString(ProFitStringKeys.ADJMV_INDICATORS_CONFLICTS_CATEGORY_SPEECH_ALERT_TONE);
                case IndicatorConflicts.VisualIndicators:
                    return UITranslator.GetString(ProFitStringKeys.ADJMV_INDICATORS_CONFLICTS_CATEGORY_VISUAL);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Dispatches to the helper for the category. The conflict list is only used by the
        /// Stimulus and SpeechAlertTone helpers, which filter it to IndicatorConflict. Other
        /// categories read the instrument's current setting directly, and unknown categories yield
        /// null.
        /// </summary>
        private List<CategoryItem> GetItemList(IndicatorConflicts indicatorConflictCategory, IEnumerable<Conflict> conflictingItems, FittingSide side)
        {
            switch (indicatorConflictCategory)
            {
                case IndicatorConflicts.VoiceLanguage:
                    return GetVoiceLanguageStrings(Instruments[side]);
                case IndicatorConflicts.LevelDependancy:
                    return GetLevelDependancyStrings(Instruments[side]);
                case IndicatorConflicts.Stimulus:
                    return GetStimulusStrings(Instruments[side], conflictingItems.OfType<IndicatorConflict>(), side);
                case IndicatorConflicts.SpeechAlertTone:
                    return GetSpeechAlertStrings(Instruments[side], conflictingItems.OfType<IndicatorConflict>(), side);
                case IndicatorConflicts.VisualIndicators:
                    return GetVisualIndicatorStrings(Instruments[side]);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Always one row: the label of the speech language currently set on this side's
        /// instrument.
        /// </summary>
        private List<CategoryItem> GetVoiceLanguageStrings(IFittingInstrument fi)
        {
            return new List<CategoryItem>()
            {
                new CategoryItem()
                {
                    ItemName = fi.VirtualHearingAid.GetComponent<IIndicatorsFeature>().SpeechLanguageAdjustment.GetCatLabelForCurrentPosition<IndicatorSpeechLanguage>()
                }
            };
        }

        /// <summary>
        /// Always one row, saying whether automatic level change is currently on or off for this
        /// side.
        /// </summary>
        private List<CategoryItem> GetLevelDependancyStrings(IFittingInstrument fi)
        {
            var countedItems = new List<CategoryItem>();
            if (fi.VirtualHearingAid.GetComponent<IIndicatorsFeature>().AutomaticLevelChangeEnabledAdjustment.Position)
            {
                countedItems.Add(new CategoryItem()
                {
                    ItemName = UITranslator.GetString(ProFitStringKeys.ADJMV_INDICATORS_CONFLICT_ENABLED)
                });
            }
            else
            {
                countedItems.Add(new CategoryItem()
                {
                    ItemName = UITranslator.GetString(ProFitStringKeys.ADJMV_INDICATORS_CONFLICT_DISABLED)
                });
            }
            return countedItems;
        }

        /// <summary>
        /// Always one row, chosen from the current LED-enabled position of this side's instrument.
        /// </summary>
        private List<CategoryItem> GetVisualIndicatorStrings(IFittingInstrument fi)
        {
            var stringKey = fi.VirtualHearingAid.GetComponent<IIndicatorsFeature>().IsLedEnabled.Position ? ProFitStringKeys.ADJMV_INDICATORS_CONFLICT_ENABLE_INDICATORS : ProFitStringKeys.ADJMV_INDICATORS_CONFLICT_DISABLE_INDICATORS;
            
            return new List<CategoryItem>()
            {
                new CategoryItem()
                {
                    ItemName = UITranslator.GetString(stringKey)
                }
            };
        }

        /// <summary>
        /// Builds one row per stimulus conflict, sorted by stimulusOrderingDictionary. Rows tied to
        /// a preset read as "N. environment: value" and the rest as "event: value".
        /// </summary>
        private List<CategoryItem> GetStimulusStrings(IFittingInstrument fi, IEnumerable<IndicatorConflict> conflictingItems, FittingSide side)
        {
            var countedItems = new List<CategoryItem>();
            var indicatorFeatureCollection = fi.VirtualHearingAid.GetComponent<IIndicatorsFeature>();
            // Reassigning the parameter makes the foreach below enumerate the sorted sequence. The
            // sort is lazy, so it runs during that loop.
            conflictingItems = conflictingItems.OrderBy(conflict =>
                    {
                        stimulusOrderingDictionary.TryGetValue(conflict.IndicatorKey, out var stimulusOrderNum);
                        return stimulusOrderNum;
                    });

            foreach (var conflict in conflictingItems)
            {
                string newItem;
                // A conflict with a preset index is shown against that memory slot. The indicator
                // used for its value is the slot's MemoryChange indicator, whatever event the
                // conflict names.
                if (conflict.PresetIndex.HasValue)
                {
                    var presetNum = conflict.PresetIndex.Value;
                    var environment =
                                    PresetUtils.GetPresetEnvironment(fi.VirtualHearingAid, presetNum);
                    var indicator = indicatorFeatureCollection.FeaturePresets[presetNum].Indicators[IndicatorEvent.MemoryChange];
                    string envName;
                    bool isIndicatorEnabledConflict = false;
                    // Slots 4 and 5 take their name from GetEnvironmentNameStringKey. The
                    // exception is when the memory-change indicator there is off and the conflict
                    // is not about enabling it; then the row is labelled as a disabled memory.
                    if (presetNum == 4 || presetNum == 5)
                    {
                        isIndicatorEnabledConflict = conflict.AdjustmentName == AdjustmentName.IndicatorEnabled;
                        envName = isIndicatorEnabledConflict || indicator.Enabled.Position ? UITranslator.GetString(GetEnvironmentNameStringKey(conflict)) : UITranslator.GetString(ProFitStringKeys.ADJMV_INDICATORS_CONFLICT_LIST_MEMORY_DISABLED);
                    }
                    else
                    {
                        // Other slots show the localized name of the environment currently
                        // assigned to that preset.
                        envName = PresetUtils.GetLocalizedCurrentEnvironmentName(fi.VirtualHearingAid, presetNum, false);
                    }
                    // The slot number is one-based: preset index 0 shows as "1." and index 4 as
                    // "5.". The format is invariant, but the number itself uses the current
                    // culture.
                    newItem = string.Format(CultureInfo.InvariantCulture, "{0}. {1}: {2}", (presetNum + 1).ToString(CultureInfo.CurrentCulture), envName,
                            GetTranslatedConflictTextForIndicator(conflict, indicator, environment, conflict.GetValueBySide(side.ToPrinozo()), isIndicatorEnabledConflict));
                }
                else
                {
                    // Rows without a preset take their label from the event mapping and their
                    // value from the instrument-level indicator for the same event.
                    _indicatorStringMappings.TryGetValue(conflict.IndicatorKey, out var stringKeyIndex);
                    var indicator = indicatorFeatureCollection.Indicators[conflict.IndicatorKey];
                    
                    newItem = string.Format(CultureInfo.InvariantCulture, "{0}: {1}",
                        UITranslator.GetString(stringKeyIndex), GetTranslatedConflictTextForIndicator(conflict, indicator, null, conflict.GetValueBySide(side.ToPrinozo())));
                }

                countedItems.Add(new CategoryItem()
                {
                    ItemName = newItem
                });
            }
            return countedItems;
        }

        /// <summary>
        /// Picks display text for the indicator's current setting, checking in this order: disabled
        /// memory, pure tone, warble tone, speech. If none of these applies, it falls back to
        /// defaultValue, which is the conflict's raw value for the side.
        /// </summary>
        private static string GetTranslatedConflictTextForIndicator(IndicatorConflict conflict, IIndicator indicator, EnvironmentName environmentName, string defaultValue, bool isIndicatorEnabledConflict = false)
        {
            // Applies only when the caller flagged an IndicatorEnabled conflict on slot 4 or 5 and
            // the indicator is now off.
            if (isIndicatorEnabledConflict && indicator.Enabled.Position == false)
            {
                return UITranslator.GetString(ProFitStringKeys.ADJMV_INDICATORS_CONFLICT_LIST_MEMORY_DISABLED);
            }

            // For a pure tone with an enabled frequency, the row shows the number plus the
            // translated unit string, for example a position of 1000 followed by the unit text.
            // Without that frequency, it shows the tone style label.
            if (indicator.IndicatorStyle.Position.IsPureTone)
            {
                if (indicator.Frequency == null || indicator.Frequency.Enabled == false)
                {
                    return indicator.IndicatorStyle.GetCatLabelForCurrentPosition<IndicatorStyle>();
                }
                return FormattableString.Invariant($"{indicator.Frequency.Position} {NGTranslationUtils.GetDormerex2String(DORMEREX2StringKeys.DIST_VOICE_INDICATORS_UNITS_HZ)}");
            }
            // A warble tone shows its style label, except for a memory-change conflict in an
            // environment that is not telephone-related, streaming or patient-configured. That
            // case falls through to the checks below.
            if (indicator.IndicatorStyle.Position == IndicatorStyle.WarbleTone)
            {
                if (conflict.IndicatorKey != IndicatorEvent.MemoryChange ||
                    environmentName.IsTelephoneRelatedEnvironment ||
                    environmentName == EnvironmentName.Streaming ||
                    environmentName == EnvironmentName.PatientConfigured)
                {
                    return indicator.IndicatorStyle.GetCatLabelForCurrentPosition<IndicatorStyle>();
                }
            }

            // Speech indicators prefer the phrase label. A low-battery indicator without a phrase
            // adjustment shows the style label instead. Any other speech indicator without a
            // phrase falls back to defaultValue.
            if (indicator.IndicatorStyle.Position == IndicatorStyle.Speech)
            {
                if (indicator.IndicatorPhrase != null)
                {
                    return indicator.IndicatorPhrase.GetCatLabelForCurrentPosition<IndicatorPhrase>();
                }
                if (conflict.IndicatorKey == IndicatorEvent.LowBattery)
                {
                    return indicator.IndicatorStyle.GetCatLabelForCurrentPosition<IndicatorStyle>();
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Builds one "label: value" row per speech/alert-tone conflict. The value is always the
        /// conflict's raw value for the side, with no translation of the setting.
        /// </summary>
        private List<CategoryItem> GetSpeechAlertStrings(IFittingInstrument fi, IEnumerable<IndicatorConflict> conflictingItems, FittingSide side)
        {
            var countedItems = new List<CategoryItem>();
            foreach (var conflict in conflictingItems)
            {
                // Starting key, used as-is only if neither branch below replaces it.
                var stringKeyIndex = ProFitStringKeys.DIST_VOICE_INDICATORS_GENERAL_TABLE_UKN;
                //this is literaally the only adjustment we need to do anything special to show
                if (conflict.IndicatorKey == IndicatorEvent.MemoryChange)
                {
                    // Memory-change conflicts are labelled by their memory slot's environment,
                    // which requires the conflict to carry a preset index.
                    stringKeyIndex = GetEnvironmentNameStringKey(conflict);
                }
                else
                {
                    // Every other event is labelled through the event-to-string mapping.
                    _indicatorStringMappings.TryGetValue(conflict.IndicatorKey, out stringKeyIndex);
                }

                string newItem = string.Format(CultureInfo.InvariantCulture, "{0}: {1}",
                    UITranslator.GetString(stringKeyIndex), conflict.GetValueBySide(side.ToPrinozo()));

                countedItems.Add(new CategoryItem()
                {
                    ItemName = newItem
                });
            }
            return countedItems;
        }

        /// <summary>
        /// Maps memory slots 0 to 5 to fixed environment labels; for example, index 3 gives the
        /// music folder name. Any other index keeps the general-table key. Reading
        /// PresetIndex.Value requires the conflict to have a preset index.
        /// </summary>
        private static ProFitStringKeys GetEnvironmentNameStringKey(IndicatorConflict conflict)
        {
            var stringKey = ProFitStringKeys.DIST_VOICE_INDICATORS_GENERAL_TABLE_UKN;
            switch (conflict.PresetIndex.Value)
            {
                case 0:
                    stringKey = ProFitStringKeys.DIST_COMMON_FOLDER_NAME_QUIET;
                    break;
                case 1:
                    stringKey = ProFitStringKeys.DIST_COMMON_FOLDER_NAME_NoiseReduction;
                    break;
                case 2:
                    stringKey = ProFitStringKeys.DIST_COMMON_FOLDER_NAME_SpeechInNoise;
                    break;
                case 3:
                    stringKey = ProFitStringKeys.DIST_COMMON_FOLDER_NAME_MUSIC;
                    break;
                case 4:
                    stringKey = ProFitStringKeys.ADJMV_INDICATORS_IND_TABLE_TRULINK;
                    break;
                case 5:
                    stringKey = ProFitStringKeys.DIST_COMMON_FOLDER_NAME_PATIENT_CONFIGURED;
                    break;
            }
            return stringKey;
        }

        /// <summary>
        /// Cancel closes without resolving anything, reporting the close as canceled.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            FireCloseCommandExecuted(true);
        }
        
        /// <summary>
        /// Gets the CancelCommand
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return _CancelCommand ?? (_CancelCommand = new DelegateCommand(ExecuteCancel));
            }
        }

        /// <summary>
        /// Occurs when [close command executed].
        /// </summary>
        public event EventHandler<CloseCommandEventArgs> CloseCommandExecuted;

        /// <summary>
        /// Detaches the download handler before notifying listeners, so a later download completion
        /// no longer reaches this dialog. Every close goes through here.
        /// </summary>
        private void FireCloseCommandExecuted(bool isCanceled)
        {
            _downloadManager.DownloadComplete -= VoiceDownloadManager_DownloadComplete;
            CloseCommandExecuted?.Invoke(this, new CloseCommandEventArgs(isCanceled));
        }

        /// <summary>
        /// The command parameter is the FittingSide whose settings become the master for both aids,
        /// so it must be boxed as a FittingSide.
        /// </summary>
        private void ExecuteSelect(object parameter)
        {
            // With no voice-language conflict, or a master set to no speech language, resolution
            // needs no voice download. The conflict check can then run straight away.
            if (!_indicatorConflictCategories.ContainsKey(IndicatorConflicts.VoiceLanguage) || Instruments[(FittingSide)parameter].VirtualHearingAid.GetComponent<IIndicatorsFeature>().SpeechLanguageAdjustment.Position == IndicatorSpeechLanguage.None)
            {
                SelectMaster((FittingSide)parameter);
                CheckForConflictsAndClose(false);
            }
            else
            {
                // If the two sides have different languages, resolving toward the master implies a
                // voice download. In that case the check and close are left to
                // VoiceDownloadManager_DownloadComplete.
                var nonMasterSide = (FittingSide)parameter == FittingSide.Right ? FittingSide.Left : FittingSide.Right;
                var downloadingVoice =
                    Instruments[nonMasterSide].VirtualHearingAid.GetComponent<IIndicatorsFeature>().SpeechLanguageAdjustment.Position !=
                    Instruments[(FittingSide)parameter].VirtualHearingAid.GetComponent<IIndicatorsFeature>().SpeechLanguageAdjustment.Position;
                SelectMaster((FittingSide)parameter);
                // Do this so that our conflict gets cleared out
                // It is visible in the UI, but not in the HA unless we do this
                if (!downloadingVoice)
                {
                    CheckForConflictsAndClose(false);
                }
            }
        }

        /// <summary>
        /// Queries the manager again after a resolution. If any conflict is left, the lists are
        /// rebuilt and the dialog stays open; otherwise it closes with the given cancel flag.
        /// </summary>
        private void CheckForConflictsAndClose(bool isCanceled)
        {
            if (_binauralConflictManager.GetIndicatorConflicts().Any())
            {
                RefreshViewModel();
            }
            else
            {
                FireCloseCommandExecuted(isCanceled);
            }
        }

        /// <summary>
        /// Converts the UI side to the type the manager expects and resolves all indicator
        /// conflicts toward it.
        /// </summary>
        private void SelectMaster(FittingSide side)
        {
            _binauralConflictManager.ResolveIndicatorsConflicts(side.ToPrinozo());
        }

        /// <summary>
        /// Gets the SelectCommand
        /// </summary>
        public ICommand SelectCommand
        {
            get
            {
                return _SelectCommand ?? (_SelectCommand = new DelegateCommand(ExecuteSelect));
            }
        }

        /// <summary>
        /// Completes the deferred path from ExecuteSelect: once the voice download finishes, the
        /// dialog re-checks for conflicts and either refreshes or closes.
        /// </summary>
        private void VoiceDownloadManager_DownloadComplete(object sender, LanguageDownloadCompleteEventArgs e)
        {
            CheckForConflictsAndClose(false);
        }
    }
}
