/*
 * Sets best-fit defaults for every indicator of the indicators feature: whether each is on, its
 * style and tone frequency, its alert pre-cue, the manual group's levels, the memory-change phrase
 * and the LED. ApplyBestFitSingle first runs the platform's indicator rules, chosen by the Piccolo
 * flag worked out in the constructor, then walks all indicators keyed by event and preset.
 * ApplyBestFitAll runs the base pass and then revisits only the memory-change indicator and phrase
 * of each affected preset. The environments feature supplies each preset's environment, which
 * gates telephone-related indicators and picks the default phrase; it and the speech-language
 * provider are both optional.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.Indicators.Implementation;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// manages the BestFit portion of the indicators.
    /// </summary>
    public class IndicatorBestFitSubService : BestFitSubServiceBase
    {
        #region Data Members / Constructor
        /// <summary>
        /// Static, so one value is shared by all instances, and every constructor call overwrites
        /// it with the platform of the firmware version it was given.
        /// </summary>
        static bool _isPiccolo;

        [NeedsDependency]
        private readonly IIndicatorsFeatureInternal _indicatorFeature;

        /// <summary>
        /// Optional dependency that may stay null; SetDefaultPhrases does nothing without it.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IIndicatorSpeechLanguageDataProvider _voiceLanguageDataProvider;

        /// <summary>
        /// Optional dependency; when null, memory-change indicators are treated as playing in
        /// EnvironmentName.Disabled and default phrases are skipped.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;

        private readonly IIndicatorFrequencyInitializationService _indicatorFrequencyInitializationService;

        /// <summary>
        /// Both arguments are checked with ThrowIfNull before anything is stored, and the platform
        /// flag is derived once here from the firmware configuration.
        /// </summary>
        public IndicatorBestFitSubService(
            IIndicatorFrequencyInitializationService indicatorFrequencyInitializationService,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            firmwareConfigurationVersion.ThrowIfNull("firmwareConfigurationVersion");
            indicatorFrequencyInitializationService.ThrowIfNull("indicatorFrequencyInitializationService");
            _indicatorFrequencyInitializationService = indicatorFrequencyInitializationService;
            _isPiccolo = firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
        }
        #endregion

        /// <summary>
        /// Orders this sub service after VolumeControlBestFitSubService; a new list is built on
        /// each read.
        /// </summary>
        public override IReadOnlyList<Type> NeedsToRunAfter => new List<Type> { typeof(VolumeControlBestFitSubService) };

        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            // Piccolo turns on automatic level change even if its adjustment is disabled, while
            // other platforms get volume-control scheme 1 only when that adjustment is enabled.
            // Each branch then runs the rules of its own feature type and skips them when the
            // feature is of another type.
            if (_isPiccolo)
            {
                _indicatorFeature.AutomaticLevelChangeEnabledAdjustment?.SetPositionEvenIfDisabled(true);
                (_indicatorFeature as PiccoloIndicatorsFeature)?.RunIndicatorsRules();
            }
            else
            {
                if (_indicatorFeature.VolumeControlSchemeAdjustment?.Enabled == true)
                    _indicatorFeature.VolumeControlSchemeAdjustment.Position = IndicatorVolumeControlScheme.Scheme1;

                (_indicatorFeature as PostNapaIndicatorsFeature)?.RunIndicatorsRules();
            }
            foreach (var entry in _indicatorFeature.AllIndicatorsWithIndicatorKeys)
            {
                var key = entry.Key;
                var indicator = entry.Value;
                var eventType = key.IndicatorType;

                // An indicator whose Enabled adjustment is unavailable is forced off and gets no
                // on/off default, style, frequency or cue settings.
                if (!indicator.Enabled.Enabled)
                {
                    indicator.Enabled.SetPositionEvenIfDisabled(false);
                    continue;
                }
                // Only a memory-change indicator bound to a preset takes that preset's
                // environment; every other indicator keeps Disabled.
                EnvironmentName whenToPlay = EnvironmentName.Disabled;
                var currentPresetEnvironment = _environmentsFeature?.FeaturePresets[presetIndex].Environment.Position;

                if (key.PresetIndex != null && eventType == IndicatorEvent.MemoryChange)
                    whenToPlay = _environmentsFeature?.FeaturePresets[key.PresetIndex.Value].Environment.Position ?? EnvironmentName.Disabled;

                // The on/off default is skipped only when the indicator's own preset is
                // telephone-related and the preset being fitted is not; for example, a
                // memory-change indicator for a telephone preset keeps its current state while a
                // non-telephone preset is fitted.
                if (!whenToPlay.IsTelephoneRelatedEnvironment || currentPresetEnvironment.IsTelephoneRelatedEnvironment)
                    SetIndicatorEnabledPosition(key.IndicatorType, indicator, patientAgeGroup);

                // The flag is true only for the memory-change indicator that belongs to the preset
                // being fitted, which lets that one take speech style or an initialized frequency.
                SetIndicatorFrequencyPosition(key.IndicatorType, indicator, eventType == IndicatorEvent.MemoryChange && presetIndex == key.PresetIndex);
                // Runs after the style is chosen, because the pre-cue is only touched when the
                // style has ended up as Speech.
                SetIndicatorAlertCuePosition(key.IndicatorType, indicator);
            }

            // Level resets and the phrase for the fitted preset happen once, after every indicator
            // has been handled, and the LED is switched on even when its adjustment is disabled.
            SetIndicatorLevelPositions();
            SetDefaultPhrases(presetIndex);

            _indicatorFeature.IsLedEnabled?.SetPositionEvenIfDisabled(true);
        }

        /// <summary>
        /// After the base pass, each affected preset gets its default phrase and a fresh look at
        /// its memory-change indicator, which is always treated as belonging to the current preset;
        /// presets without that indicator only get the phrase.
        /// </summary>
        public override void ApplyBestFitAll(int starNormalPresetIndex, IReadOnlyCollection<int> affectedPresetIndexes, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            base.ApplyBestFitAll(starNormalPresetIndex, affectedPresetIndexes, target, patientAgeGroup, bestFitSideContext, preferences);

            foreach (var presetIndex in affectedPresetIndexes)
            {
                SetDefaultPhrases(presetIndex);
                IIndicator indicator;
                if (_indicatorFeature.FeaturePresets[presetIndex].Indicators.TryGetValue(IndicatorEvent.MemoryChange, out indicator))
                {
                    if (indicator.Enabled.Enabled)
                    {
                        SetIndicatorEnabledPosition(indicator.IndicatorType, indicator, patientAgeGroup);
                    }
                    SetIndicatorFrequencyPosition(indicator.IndicatorType, indicator, true);
                }
            }
        }

        /// <summary>
        /// Turns the indicator on or off by event and age group and leaves unlisted events
        /// untouched. For example, with Kindergarten, MemoryChange, Telephone, balance and
        /// volume-control events go off, while LowBattery stays on because only Preschooler turns
        /// it off.
        /// </summary>
        private static void SetIndicatorEnabledPosition(IndicatorEvent indicatorEvent, IIndicator indicator, PatientAgeGroup patientAgeGroup)
        {
            if (indicatorEvent == IndicatorEvent.MemoryChange
                || indicatorEvent == IndicatorEvent.Telephone)
            {
                indicator.Enabled.Position = patientAgeGroup == PatientAgeGroup.Normal || patientAgeGroup == PatientAgeGroup.ElementarySchool;
            }
            else if (indicatorEvent.IsBalanceIndicator
                || indicatorEvent.IsTinnitusIndicator
                || indicatorEvent.IsVolumeControlIndicator
                || indicatorEvent == IndicatorEvent.SelfCheckFail
                || indicatorEvent == IndicatorEvent.SelfCheckPass
                || indicatorEvent == IndicatorEvent.Mute
                || indicatorEvent == IndicatorEvent.TruLink
                || indicatorEvent == IndicatorEvent.ComfortBoost)
            {
                indicator.Enabled.Position = patientAgeGroup == PatientAgeGroup.Normal;
            }
            else if (indicatorEvent == IndicatorEvent.LowBattery)
            {
                indicator.Enabled.Position = patientAgeGroup != PatientAgeGroup.Preschooler;
            }
            else if (indicatorEvent.IsCrosStreamIndicator)
            {
                // Cros-stream indicators copy their availability into their position, so an
                // available one is switched on.
                indicator.Enabled.Position = indicator.Enabled.Enabled;
            }
            else if (IndicatorIsAlwaysEnabled(indicatorEvent))
            {
                indicator.Enabled.Position = true;
            }
            // else do not modify values
        }

        /// <summary>
        /// Events listed here are switched on for every age group, along with any accessory-stream
        /// event.
        /// </summary>
        private static bool IndicatorIsAlwaysEnabled(IndicatorEvent indicatorEvent)
        {
            return
                indicatorEvent == IndicatorEvent.CellPhone ||
                indicatorEvent == IndicatorEvent.MobileNotification ||
                indicatorEvent == IndicatorEvent.PowerOn ||
                indicatorEvent == IndicatorEvent.AppointmentReminder ||
                indicatorEvent == IndicatorEvent.FavoriteButton ||
                indicatorEvent == IndicatorEvent.T2Wake ||
                indicatorEvent == IndicatorEvent.GenericFail ||
                indicatorEvent == IndicatorEvent.Shutdown ||
                indicatorEvent == IndicatorEvent.PowerOff ||
                indicatorEvent == IndicatorEvent.CallWaiting ||
                indicatorEvent.IsAccessoryStreamIndicator;
        }

        /// <summary>
        /// Picks the first usable style in the order Speech, Tone, WarbleTone. Speech needs a
        /// speech language other than None, and a memory-change indicator of another preset then
        /// keeps its style; Tone needs an enabled Tone position and never applies to PowerOn. Only
        /// when no branch matches does the frequency service run, and then only for the current
        /// preset's memory-change indicator.
        /// </summary>
        private void SetIndicatorFrequencyPosition(IndicatorEvent indicatorEvent, IIndicator indicator, bool isMemoryChangeRelatedToCurrentPreset)
        {
            var speechOn = _indicatorFeature.SpeechLanguageAdjustment.Position != IndicatorSpeechLanguage.None;

            if (indicator.IndicatorStyle.PositionMap.ContainsPosition(IndicatorStyle.Speech) && speechOn)
            {
                if (indicatorEvent != IndicatorEvent.MemoryChange || isMemoryChangeRelatedToCurrentPreset)
                {
                    indicator.IndicatorStyle.Position = IndicatorStyle.Speech;
                }
            }
            else if (indicator.IndicatorStyle.PositionMap.ContainsPosition(IndicatorStyle.Tone) && indicator.IndicatorStyle.PositionMap[IndicatorStyle.Tone].Enabled && indicatorEvent != IndicatorEvent.PowerOn)
            {
                indicator.IndicatorStyle.Position = IndicatorStyle.Tone;
                // Takes the enabled frequency nearest to 1000.
                indicator.Frequency.SetClosestEnabledPosition(1000);
            }
            else if (indicator.IndicatorStyle.PositionMap.ContainsPosition(IndicatorStyle.WarbleTone))
            {
                indicator.IndicatorStyle.Position = IndicatorStyle.WarbleTone;
            }
            else if (isMemoryChangeRelatedToCurrentPreset)
            {
                _indicatorFrequencyInitializationService.InitializeFrequency(indicatorEvent, indicator);
            }
        }

        private void SetIndicatorLevelPositions()
        {
            // Only the Manual group's speech and tone levels are reset.
            _indicatorFeature.IndicatorGroups[IndicatorGroupId.Manual].ResetSpeechLevel();
            _indicatorFeature.IndicatorGroups[IndicatorGroupId.Manual].ResetToneLevel();
        }

        private static void SetIndicatorAlertCuePosition(IndicatorEvent indicatorEvent, IIndicator indicator)
        {
            // Leaves the pre-cue alone when it is absent, unavailable, or the indicator's style is
            // not Speech.
            if (indicator.PreCueEnabled == null || !indicator.PreCueEnabled.Enabled || indicator.IndicatorStyle.Position != IndicatorStyle.Speech)
            {
                return;
            }
            // Because && binds tighter than ||, the Piccolo check only applies to
            // EmergencyManagementCommunicationFailure; the other listed events get a pre-cue on
            // every platform.
            if (indicatorEvent == IndicatorEvent.LowBattery
                || indicatorEvent == IndicatorEvent.AppointmentReminder
                || indicatorEvent == IndicatorEvent.EmergencyManagementAlertSent
                || indicatorEvent == IndicatorEvent.EmergencyManagementAlertReceived
                || indicatorEvent == IndicatorEvent.EmergencyManagementAlertCanceled
                || indicatorEvent == IndicatorEvent.EmergencyManagementCommunicationFailure && _isPiccolo)
            {
                // An existing true is cleared before being set again, so the final write always
                // moves the value from false to true.
                if (indicator.PreCueEnabled.Position)
                {
                    indicator.PreCueEnabled.Position = false;
                }
                indicator.PreCueEnabled.Position = true;
            }
            else
            {
                indicator.PreCueEnabled.Position = false;
            }
        }

        private void SetDefaultPhrases(int presetIndex)
        {
            // Needs both optional dependencies; without either, phrases keep their current values.
            if (_voiceLanguageDataProvider == null || _environmentsFeature == null)
            {
                return;
            }

            var indicators = _indicatorFeature.FeaturePresets[presetIndex];
            IIndicator indicator;
            if (indicators.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out indicator) && indicator.IndicatorPhrase != null)
            {
                // The phrase comes from the provider for the environment of the indicators' own
                // PresetIndex, the platform flag and the requested preset index, and is written
                // even if the phrase adjustment is disabled.
                indicator.IndicatorPhrase.SetPositionEvenIfDisabled(_voiceLanguageDataProvider.GetDefaultPhraseForEnvironment(_environmentsFeature.FeaturePresets[indicators.PresetIndex].Environment.Position, _isPiccolo, presetIndex));
            }
        }
    }
}
