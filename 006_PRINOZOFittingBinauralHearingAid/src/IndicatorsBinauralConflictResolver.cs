/*
 * Finds and settles left/right mismatches in the indicator settings of a pair of hearing aids,
 * using a BinauralConflictManager for the comparisons and the copying. GetConflicts asks the
 * manager to compare single adjustments, per-event indicator sets and the memory-change indicator
 * of the presets. It tags each conflict that comes back with the Indicators category, adds an
 * adjustment name for single adjustments, and returns them in that order. Resolve passes the
 * chosen side and the same kind of static accessor delegates to the manager's match-master calls.
 * The ear-to-ear flag, read once at construction, gates the volume control scheme check, is handed
 * to the set and preset comparisons, and in Resolve gates styles, phrases, frequencies, the volume
 * control scheme and most preset indicator settings.
 */
namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Indicators;
    using PRINOZO.VirtualFitting.HearingAid;

    /// <summary>
    /// Implements both resolver interfaces: listing and resolving conflicts, plus the binaural
    /// support check.
    /// </summary>
    public class IndicatorsBinauralConflictResolver : IBinauralConflictResolver, IBinauralConflictResolverSupport
    {
        private readonly BinauralConflictManager _manager;
        /// <summary>
        /// Copied once from the manager in the constructor, so a later change to the manager's
        /// SupportsEarToEarControl is not seen by this instance.
        /// </summary>
        private readonly bool _supportsEarToEarControl;

        public IndicatorsBinauralConflictResolver(BinauralConflictManager manager)
        {
            this._manager = manager;

            _supportsEarToEarControl = manager.SupportsEarToEarControl;
        }

        /// <summary>
        /// Builds a new list on each call. A null result from the manager means no conflict and is
        /// skipped, so an empty list means the manager reported nothing for any compared setting.
        /// </summary>
        public IEnumerable<Conflict> GetConflicts()
        {
            var conflicts = new List<Conflict>();

            // Indicator conflicts
            if (_supportsEarToEarControl)
            {
                // The volume control scheme is compared only when ear-to-ear control is supported;
                // the other single adjustments are always compared.
                var volumeControlSchemeConflict = this._manager.GetConflictBetweenTwoAdjustmentPositions<IndicatorVolumeControlScheme>(VolumeControlSchemeAdjustment);
                if (volumeControlSchemeConflict != null)
                {
                    SetUpVolumeControlSchemeParameters(volumeControlSchemeConflict);
                    conflicts.Add(volumeControlSchemeConflict);
                }
            }

            var speechLanguageConflict = this._manager.GetConflictBetweenTwoAdjustmentPositions<IndicatorSpeechLanguage>(SpeechLanguageAdjustment);
            if (speechLanguageConflict != null)
            {
                SetUpSpeechLanguageParameters(speechLanguageConflict);
                conflicts.Add(speechLanguageConflict);
            }

            var automaticLevelChangeConflict = this._manager.GetConflictBetweenTwoAdjustmentPositions<bool>(AutomaticLevelChangeEnabledAdjustment);
            if (automaticLevelChangeConflict != null)
            {
                SetUpAutomaticLevelChangeConflictParameters(automaticLevelChangeConflict);
                conflicts.Add(automaticLevelChangeConflict);
            }

            var isLedEnabledConflict = this._manager.GetConflictBetweenTwoAdjustmentPositions<bool>(IsLedEnabledAdjustment);
            if (isLedEnabledConflict != null)
            {
                SetUpIsLedEnabledConflictParameters(isLedEnabledConflict);
                conflicts.Add(isLedEnabledConflict);
            }

            // The cast fixes the delegate type of the method group for the manager's generic call.
            // The typed foreach casts each returned item, so anything that is not an
            // IndicatorConflict throws InvalidCastException. IndicatorsDictionary leaves out the
            // private and contextual VC events.
            foreach (IndicatorConflict conflict in this._manager.GetConflictBetweenTwoIndicatorSets(
                (Func<IVirtualHearingAid, IDictionary<IndicatorEvent, IIndicator>>)IndicatorsDictionary, _supportsEarToEarControl))
            {
                SetUpIndicatorsConflictParameters(conflict);
                conflicts.Add(conflict);
            }

            // Preset Indicator Conflicts
            foreach (IndicatorConflict conflict in this._manager.GetConflictBetweenTwoPresetIndicators(
                (Func<int, IVirtualHearingAid, IIndicator>)PresetIndicator, AreIndicatorsCompatible, _supportsEarToEarControl))
            {
                // Preset conflicts come from the MemoryChange indicator that PresetIndicator
                // returns for a preset index, with AreIndicatorsCompatible passed as the
                // compatibility check.
                SetUpIndicatorsConflictParameters(conflict);
                conflicts.Add(conflict);
            }

            return conflicts;
        }

        /// <summary>
        /// Hands sideChosen and one accessor per setting to the manager's match-master calls.
        /// Style, phrase and frequency are matched as per-event sets here, while GetConflicts
        /// compares whole indicators. Pre-cue, speech language, automatic level change and LED are
        /// matched whether or not ear-to-ear control is supported.
        /// </summary>
        public void Resolve(Side sideChosen)
        {
            if (_supportsEarToEarControl)
            {
                this._manager.SetSlaveVhaAdjustmentSetPositionsToMatchMaster<IndicatorEvent, IndicatorStyle>(
                    sideChosen, IndicatorsStylesDictionary, null);

                this._manager.SetSlaveVhaAdjustmentSetPositionsToMatchMaster<IndicatorEvent, IndicatorPhrase>(
                    sideChosen, IndicatorsPhrasesDictionary, null);

                this._manager.SetSlaveVhaAdjustmentSetPositionsToMatchMaster<IndicatorEvent, int>(
                    sideChosen, IndicatorsFrequenciesDictionary, null);

                this._manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, VolumeControlSchemeAdjustment);

                this._manager.SetSlavePresetAdjustmentPositionToMatchMaster<int>(sideChosen, PresetIndicatorFrequency);
                this._manager.SetSlavePresetAdjustmentPositionToMatchMaster<IndicatorPhrase>(sideChosen, PresetIndicatorPhrase);
                this._manager.SetSlavePresetAdjustmentPositionToMatchMaster<IndicatorStyle>(sideChosen, PresetIndicatorStyle);
                // Only presets listed as auto-streaming or mobile give an adjustment through this
                // accessor; other indices yield null.
                this._manager.SetSlavePresetAdjustmentPositionToMatchMaster<bool>(sideChosen, PresetIndicatorEnabledForAutostreamAndMobliePresets);
            }

            this._manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, SpeechLanguageAdjustment);

            this._manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, AutomaticLevelChangeEnabledAdjustment);
            this._manager.SetSlaveVhaAdjustmentPositionToMatchMaster(sideChosen, IsLedEnabledAdjustment);

            // Per-event pre-cue is matched in every case, using a dictionary that also includes
            // the private and contextual VC events.
            this._manager.SetSlaveVhaAdjustmentSetPositionsToMatchMaster<IndicatorEvent, bool>(
                sideChosen, IndicatorsPreCueEnabledDictionary, null);

            this._manager.SetSlavePresetAdjustmentPositionToMatchMaster(sideChosen, PresetIndicatorPreCueEnabled);
        }

        /// <summary>
        /// Set-level and preset conflicts get only the category; the single-adjustment setups below
        /// also set an adjustment name.
        /// </summary>
        private static void SetUpIndicatorsConflictParameters(Conflict conflict)
        {
            conflict.PairingConflictCategory = PairingConflictCategory.Indicators;
        }

        private static void SetUpAutomaticLevelChangeConflictParameters(Conflict conflict)
        {
            conflict.AdjustmentName = AdjustmentName.AutomaticLevelChangeEnabled;
            conflict.PairingConflictCategory = PairingConflictCategory.Indicators;
        }

        private static void SetUpSpeechLanguageParameters(Conflict conflict)
        {
            conflict.AdjustmentName = AdjustmentName.SpeechLanguage;
            conflict.PairingConflictCategory = PairingConflictCategory.Indicators;
        }

        private static void SetUpVolumeControlSchemeParameters(Conflict conflict)
        {
            conflict.AdjustmentName = AdjustmentName.VolumeControlScheme;
            conflict.PairingConflictCategory = PairingConflictCategory.Indicators;
        }

        private static void SetUpIsLedEnabledConflictParameters(Conflict conflict)
        {
            conflict.AdjustmentName = AdjustmentName.IsLedEnabledAdjustment;
            conflict.PairingConflictCategory = PairingConflictCategory.Indicators;
        }

        /// <summary>
        /// Treats a Loop/Normal pairing as compatible in either order. Example: left at Loop and
        /// right at Normal, with no enabled Loop position in the right map, gives true. Both at
        /// Loop, both at Normal, or either phrase null gives false.
        /// </summary>
        private static bool AreIndicatorsCompatible(IIndicator leftSideIndicator, IIndicator rightSideIndicator)
        {
            if (leftSideIndicator.IndicatorPhrase == null || rightSideIndicator.IndicatorPhrase == null)
            {
                return false;
            }

            return IndicatorPhrasesCompatible(leftSideIndicator.IndicatorPhrase, rightSideIndicator.IndicatorPhrase) ||
                IndicatorPhrasesCompatible(rightSideIndicator.IndicatorPhrase, leftSideIndicator.IndicatorPhrase);
        }

        /// <summary>
        /// Checks one direction only. It returns true when the first is at Loop, the second is at
        /// Normal, and the second cannot select Loop because its map lacks that position or marks
        /// it disabled.
        /// </summary>
        private static bool IndicatorPhrasesCompatible(
            IAdjustment<IndicatorPhrase> firstIndicator, IAdjustment<IndicatorPhrase> secondIndicator)
        {
            if (firstIndicator.Position == IndicatorPhrase.Loop)
            {
                return !(secondIndicator.PositionMap.ContainsPosition(IndicatorPhrase.Loop)
                    && secondIndicator.PositionMap[IndicatorPhrase.Loop].Enabled)
                    && secondIndicator.Position == IndicatorPhrase.Normal;
            }

            return false;
        }

        /// <summary>
        /// Used to determine whether the binaural conflict resolution 
        /// feature is supported at a binaural level.
        /// </summary>
        public bool IsConflictResolverSupportedBinaurally()
        {
            // Both aids must report the indicators feature; if either lacks it, the resolver
            // counts as unsupported binaurally.
            return this._manager.LeftAid.IsComponentSupported<IIndicatorsFeature>(false)
                && this._manager.RightAid.IsComponentSupported<IIndicatorsFeature>(false);
        }

        /// <summary>
        /// This builder and the ones below call GetComponent without a null check, so the aid must
        /// have the indicators feature. Dictionary.Add throws if a key repeats in Indicators.
        /// </summary>
        private static IDictionary<IndicatorEvent, IAdjustment<IndicatorStyle>> IndicatorsStylesDictionary(IVirtualHearingAid aid)
        {
            var dictionary = new Dictionary<IndicatorEvent, IAdjustment<IndicatorStyle>>();
            foreach (var pair in aid.GetComponent<IIndicatorsFeature>().Indicators)
            {
                dictionary.Add(pair.Key, pair.Value.IndicatorStyle);
            }

            return dictionary;
        }

        private static IDictionary<IndicatorEvent, IAdjustment<IndicatorPhrase>> IndicatorsPhrasesDictionary(IVirtualHearingAid aid)
        {
            var dictionary = new Dictionary<IndicatorEvent, IAdjustment<IndicatorPhrase>>();
            foreach (var pair in aid.GetComponent<IIndicatorsFeature>().Indicators)
            {
                dictionary.Add(pair.Key, pair.Value.IndicatorPhrase);
            }

            return dictionary;
        }

        private static IDictionary<IndicatorEvent, IAdjustment<int>> IndicatorsFrequenciesDictionary(IVirtualHearingAid aid)
        {
            var dictionary = new Dictionary<IndicatorEvent, IAdjustment<int>>();
            foreach (var pair in aid.GetComponent<IIndicatorsFeature>().Indicators)
            {
                dictionary.Add(pair.Key, pair.Value.Frequency);
            }

            return dictionary;
        }

        private static IDictionary<IndicatorEvent, IAdjustment<bool>> IndicatorsPreCueEnabledDictionary(IVirtualHearingAid aid)
        {
            var dictionary = new Dictionary<IndicatorEvent, IAdjustment<bool>>();
            foreach (var pair in aid.GetComponent<IIndicatorsFeature>().Indicators)
            {
                dictionary.Add(pair.Key, pair.Value.PreCueEnabled);
            }

            return dictionary;
        }

        /// <summary>
        /// Unlike the style, phrase, frequency and pre-cue builders, this one drops events whose
        /// names mark them as private or contextual VC. Those events are therefore not handed to
        /// the indicator-set comparison.
        /// </summary>
        private static IDictionary<IndicatorEvent, IIndicator> IndicatorsDictionary(IVirtualHearingAid aid)
        {
            var dictionary = new Dictionary<IndicatorEvent, IIndicator>();

            var allIndicators = aid.GetComponent<IIndicatorsFeature>().Indicators;
            foreach (var indicatorEntry in allIndicators.Where(i => !IsPrivateVCIndicatorEvent(i.Key)))
            {
                dictionary.Add(indicatorEntry.Key, indicatorEntry.Value);
            }

            return dictionary;
        }

        private static bool IsPrivateVCIndicatorEvent(IndicatorEvent indicatorEvent)
        {
            // Instead of listing the private VC indicator events here, which could become outdated,
            // we check the prefix of the event name
            string indicatorEventString = indicatorEvent.ToString();
            // Uses an ordinal prefix match on the enum value's name, so the case must match
            // exactly.
            return (indicatorEventString.StartsWith("PrivateVC", StringComparison.Ordinal)
                || indicatorEventString.StartsWith("ContextualVC", StringComparison.Ordinal));
        }
        #region Preset indicators

        /// <summary>
        /// Returns null when the aid lacks the indicators feature, has no feature presets, or the
        /// preset has no MemoryChange indicator. presetIndex is used directly as an index into
        /// FeaturePresets.
        /// </summary>
        private static IIndicator PresetIndicator(int presetIndex, IVirtualHearingAid aid)
        {
            var indicatorsFeature = aid.GetComponent<IIndicatorsFeature>();
            if (indicatorsFeature == null || !indicatorsFeature.FeaturePresets.Any())
            {
                return null;
            }

            indicatorsFeature.FeaturePresets[presetIndex].Indicators.TryGetValue(IndicatorEvent.MemoryChange, out IIndicator presetIndicator);
            return presetIndicator;
        }
        #endregion

        #region Adjustments

        /// <summary>
        /// The single-adjustment accessors return null through ?. when the indicators feature is
        /// absent, and the manager receives them as delegates.
        /// </summary>
        private static IAdjustment<bool> AutomaticLevelChangeEnabledAdjustment(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IIndicatorsFeature>()?.AutomaticLevelChangeEnabledAdjustment;
        }

        private static IAdjustment<IndicatorSpeechLanguage> SpeechLanguageAdjustment(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IIndicatorsFeature>()?.SpeechLanguageAdjustment;
        }

        private static IAdjustment<IndicatorVolumeControlScheme> VolumeControlSchemeAdjustment(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IIndicatorsFeature>()?.VolumeControlSchemeAdjustment;
        }

        private static IAdjustment<bool> IsLedEnabledAdjustment(IVirtualHearingAid aid)
        {
            return aid.GetComponent<IIndicatorsFeature>()?.IsLedEnabled;
        }

        /// <summary>
        /// Each preset accessor inherits every null case of PresetIndicator and adds its own
        /// through ?.
        /// </summary>
        private static IAdjustment<int> PresetIndicatorFrequency(int presetIndex, IVirtualHearingAid aid)
        {
            return PresetIndicator(presetIndex, aid)?.Frequency;
        }

        private static IAdjustment<IndicatorPhrase> PresetIndicatorPhrase(int presetIndex, IVirtualHearingAid aid)
        {
            return PresetIndicator(presetIndex, aid)?.IndicatorPhrase;
        }

        private static IAdjustment<IndicatorStyle> PresetIndicatorStyle(int presetIndex, IVirtualHearingAid aid)
        {
            return PresetIndicator(presetIndex, aid)?.IndicatorStyle;
        }

        private static IAdjustment<bool> PresetIndicatorPreCueEnabled(int presetIndex, IVirtualHearingAid aid)
        {
            return PresetIndicator(presetIndex, aid)?.PreCueEnabled;
        }

        private static IAdjustment<bool> PresetIndicatorEnabledForAutostreamAndMobliePresets(int presetIndex, IVirtualHearingAid aid)
        {
            // A null list counts as not containing the index, because the lifted comparison yields
            // null, which is not true. Example: index 3, with AutoStreamingPresets null and
            // MobilePresets holding 3, passes the check and returns the MemoryChange indicator's
            // Enabled adjustment.
            if (aid.PresetConfiguration.AutoStreamingPresets?.Contains(presetIndex) != true &&
                aid.PresetConfiguration.MobilePresets?.Contains(presetIndex) != true)
            {
                return null;
            }

            return PresetIndicator(presetIndex, aid)?.Enabled;
        }
        #endregion
    }
}
