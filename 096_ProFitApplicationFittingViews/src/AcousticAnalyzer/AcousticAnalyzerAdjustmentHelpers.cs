/*
 * Static helpers that let the acoustic analyzer work with a virtual hearing aid by
 * AdjustmentClassType. GetAdjustmentFromType picks the feature component for each type, and
 * usually a preset within it, and returns the matching adjustment. Integer level adjustments are
 * first passed through GetIntAdjustmentWithOnlySupportedPositions, which trims positions that have
 * no label key. IsDnnSaSupportBinaurallyMismatched calls GetAdjustmentFromType once for every
 * fitting preset on each side. The string helpers map each type to translated undo text or header
 * text, and the session-notes helper reuses the header lookup. The class keeps no state, so its
 * methods can be called in any order.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System.Globalization;
using System.Linq;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Provides static helper methods for the AcousticAnalyzer.
    /// </summary>
    public static class AcousticAnalyzerAdjustmentHelpers
    {
        /// <summary>
        /// Gets an IAdjustment typed as an integer that only contains supported positions for the given adjustment.
        /// If the given adjustment already contains only supported positions, then that adjustment is returned.
        /// </summary>
        /// <param name="adj">The adjustment to get an adjustment with only suppported positions from.</param>
        /// <returns>The supported adjustment.</returns>
        private static IAdjustment<int> GetIntAdjustmentWithOnlySupportedPositions(IAdjustment<int> adj)
        {
            // A null input returns null, so callers can pass the result of a ?. chain straight in
            // without checking it first.
            if (adj == null)
            {
                return null;
            }

            // Positions whose LabelStringKey is null or empty are counted as unsupported. The
            // count covers the whole PositionMap, not only its tail.
            int unsupportedPositionsCount = 0;
            for (int i = 0; i < adj.PositionMap.Count; ++i)
            {
                if (string.IsNullOrEmpty(adj.PositionMap[i].LabelStringKey))
                {
                    unsupportedPositionsCount++;
                }
            }

            // When every position has a label, the original adjustment is returned unchanged.
            // Otherwise it is wrapped with a minimum of 0 and a maximum of Count minus unsupported
            // minus 1. For example, a PositionMap of 5 entries with 2 empty labels gives a maximum
            // of 5 - 2 - 1 = 2, so positions 0 through 2 are allowed.
            return unsupportedPositionsCount == 0
                ? adj
                : new OverrideMinMaxPositionAdjustment(adj, 0, adj.PositionMap.Count - unsupportedPositionsCount - 1);
        }

        /// <summary>
        /// Gets an adjustment from a given type.
        /// </summary>
        /// <param name="type">The type of adjustment to get.</param>
        /// <param name="vha">A virtual hearing aid which must contain the adjustment.</param>
        /// <param name="currentPresetIndex">The current preset index of the VHA.</param>
        /// <returns>The requested adjustment, or null if none was found.</returns>
        public static IAdjustment<T> GetAdjustmentFromType<T>(AdjustmentClassType type, IVirtualHearingAid vha, int currentPresetIndex)
        {
            // A null hearing aid gives null for every type, before any type or generic-argument
            // check runs.
            if (vha == null)
            { 
                return null;
            }

            // The result is held as object because each case yields an adjustment with a different
            // type argument. It is cast to IAdjustment<T> only once, at the end.
            object result = null;

            // A case fills result only when T equals the type that case expects. A mismatched T
            // leaves result null, so the method returns null instead of reaching the cast. Every
            // ?. in the chains turns a missing component or a null preset into null.
            switch (type)
            {
                case AdjustmentClassType.BinauralNoiseReduction:
                    if (typeof(T) == typeof(bool))
                    {
                        result = vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()?
                                  .FeaturePresets[currentPresetIndex]?.IsBinauralSpeechInNoiseGainReductionEnabled;
                    }
                    break;
                case AdjustmentClassType.TransientNoiseReduction:
                    if (typeof(T) == typeof(int))
                    {
                        // Transient noise reduction levels are trimmed so that only positions with
                        // label keys remain reachable.
                        result = GetIntAdjustmentWithOnlySupportedPositions(vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()?
                                  .FeaturePresets[currentPresetIndex]?.TransientNoiseReductionLevel);
                    }
                    break;
                case AdjustmentClassType.MonauralNoiseReduction:
                    // MonauralNoiseReduction and SMNR read the same
                    // SpeechInNoiseGainReductionLevel. FeatureUtils.SupportsMNR decides which of
                    // the two types returns it, so for one hearing aid at most one of them is
                    // non-null.
                    if (typeof(T) == typeof(int) && FeatureUtils.SupportsMNR(vha))
                    {
                        result = GetIntAdjustmentWithOnlySupportedPositions(vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()?
                                  .FeaturePresets[currentPresetIndex]?.SpeechInNoiseGainReductionLevel);
                    }
                    break;
                case AdjustmentClassType.SMNR:
                    // This is the negated SupportsMNR check, the complement of the
                    // MonauralNoiseReduction case.
                    if (typeof(T) == typeof(int) && !FeatureUtils.SupportsMNR(vha))
                    {
                        result = GetIntAdjustmentWithOnlySupportedPositions(vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()?
                                  .FeaturePresets[currentPresetIndex]?.SpeechInNoiseGainReductionLevel);
                    }
                    break;
                case AdjustmentClassType.Quiet:
                    if (typeof(T) == typeof(int))
                    {
                        // Quiet reads the Expansion adjustment from the Meco feature preset, not
                        // from the environment classification feature.
                        result = GetIntAdjustmentWithOnlySupportedPositions(vha.GetComponent<IMecoFeature>()?
                                 .FeaturePresets[currentPresetIndex]?.Expansion);
                    }
                    break;
                case AdjustmentClassType.Wind:
                    if (typeof(T) == typeof(int))
                    {
                        result = GetIntAdjustmentWithOnlySupportedPositions(vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()?
                                 .FeaturePresets[currentPresetIndex]?.WindGainReductionLevel);
                    }
                    break;
                case AdjustmentClassType.Machine:
                    if (typeof(T) == typeof(int))
                    {
                        result = GetIntAdjustmentWithOnlySupportedPositions(vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()?
                                 .FeaturePresets[currentPresetIndex]?.MachineGainReductionLevel);
                    }
                    break;
                case AdjustmentClassType.Music:
                    if (typeof(T) == typeof(int))
                    {
                        // Music strength is returned as it is, without the supported-positions
                        // trimming that Wind and Machine receive.
                        result = vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()?
                                 .FeaturePresets[currentPresetIndex]?.MusicGainAdaptationStrength;
                    }
                    break;
                case AdjustmentClassType.Directionality:
                    if (typeof(T) == typeof(DirectionalityMode))
                    {
                        result = vha.GetComponent<IDirectionalityFeature>()?
                            .FeaturePresets[currentPresetIndex]?.DirectionalityMode;
                    }
                    break;
                case AdjustmentClassType.DirectionalityTime:
                    if (typeof(T) == typeof(int))
                    {
                        // The directional time constant is read from the feature itself rather
                        // than from a preset, so currentPresetIndex has no effect for this type.
                        result = vha.GetComponent<IDirectionalityFeature>()?.DirectionalTimeConstant;
                    }
                    break;
                case AdjustmentClassType.SpatialAdaptation:
                    if (typeof(T) == typeof(bool))
                    {
                        result = vha.GetComponent<IDirectionalityFeature>()?
                            .FeaturePresets[currentPresetIndex]?.IsDnnBasedSpatialAwarenessEnabled;
                    }
                    break;
                case AdjustmentClassType.FastCompressorStrength:
                    if (typeof(T) == typeof(int))
                    {
                        // The fast compressor gain comes from the Meco preset and is not trimmed
                        // to supported positions.
                        result = vha.GetComponent<IMecoFeature>()?.FeaturePresets[currentPresetIndex]?.FastCompressorGain;
                    }
                    break;
                case AdjustmentClassType.WindE2E:
                    if (typeof(T) == typeof(bool))
                    {
                        // The ear-to-ear flags here and in the next three cases are feature-level
                        // adjustments, so they also ignore currentPresetIndex.
                        result = vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.IsWindEarToEarEnabled;
                    }
                    break;
                case AdjustmentClassType.MachineE2E:
                    if (typeof(T) == typeof(bool))
                    {
                        result = vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.IsMachineEarToEarEnabled;
                    }
                    break;
                case AdjustmentClassType.MusicE2E:
                    if (typeof(T) == typeof(bool))
                    {
                        result = vha.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.IsMusicEarToEarEnabled;
                    }
                    break;
                case AdjustmentClassType.DirectionalityE2E:
                    if (typeof(T) == typeof(bool))
                    {
                        result = vha.GetComponent<IDirectionalityFeature>()?.IsDirectionalityEarToEarEnabled;
                    }
                    break;
                case AdjustmentClassType.FrequencyTranslation:
                    if (typeof(T) == typeof(bool))
                    {
                        result = vha.GetComponent<IFrequencyTranslationFeature>()?
                            .FeaturePresets[currentPresetIndex]?.IsFrequencyTranslationEnabled;
                    }
                    break;
                // Types without a case here, such as those handled only by the string helpers,
                // return null right away.
                default:
                    return null;
            }

            if (result == null)
            {
                // This is where a missing component, a missing preset, a missing adjustment or a T
                // mismatch ends up as null.
                return null;
            }

            // The cast relies on the property chosen in each case being an IAdjustment of the type
            // that case checked T against.
            return (IAdjustment<T>)result;
        }

        /// <summary>
        /// Gets the undo text to use for an adjustment that has the given AdjustmentClassType.
        /// </summary>
        /// <param name="type">The type of adjustment to get undo text for.</param>
        /// <param name="wtsp">The WTSP to use when getting undo text.</param>
        /// <returns>The AdjustmentUndoTextInfo for the adjustment.</returns>
        public static AdjustmentUndoTextInfo GetAdjustmentUndoTextFromType(
                AdjustmentClassType type,
                IWinningTranslatedSynonymProvider wtsp)
        {
            // The undo text is the same display string that GetStringForAdjustmentClassType
            // builds. Types with no mapping produce an undo entry whose text is empty.
            return new AdjustmentUndoTextInfo(GetStringForAdjustmentClassType(type, wtsp), false, UndoTextTypeOption.UseBaseText);
        }

        /// <summary>
        /// Gets the string to use for the given AdjustmentClassType.
        /// </summary>
        /// <param name="adjustmentClassType">The type to get the string for.</param>
        /// <param name="wtsp">The WTSP to use for synonyms.</param>
        /// <returns>The string to use for display.</returns>
        private static string GetStringForAdjustmentClassType(
            AdjustmentClassType adjustmentClassType,
            IWinningTranslatedSynonymProvider wtsp)
        {
            // MonauralNoiseReduction and SMNR share the same speech-in-noise text.
            // FrequencyTranslation and any other unlisted type fall through to an empty string.
            switch (adjustmentClassType)
            {
                case AdjustmentClassType.BinauralNoiseReduction:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_BinauralNoiseReduction);
                case AdjustmentClassType.TransientNoiseReduction:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_TransientNoiseReduction);
                case AdjustmentClassType.MonauralNoiseReduction:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_SpeechInNoise);
                case AdjustmentClassType.SMNR:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_SpeechInNoise);
                case AdjustmentClassType.Quiet:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_Quiet);
                case AdjustmentClassType.Wind:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_Wind);
                case AdjustmentClassType.Machine:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_Machine);
                case AdjustmentClassType.Music:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_Music);
                case AdjustmentClassType.Directionality:
                    // Directionality is the only case that dereferences wtsp. Its translated text
                    // is a format string, and the winning synonym for the directional system name
                    // is inserted into it using the current culture.
                    return string.Format(
                        CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CO_DirectionalityDTCBinauralMode),
                        wtsp.GetWinningTranslatedSynonym(Synonyms.DirectionalSystemName, false));
                case AdjustmentClassType.DirectionalityTime:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CO_DirectionalityTime);
                case AdjustmentClassType.WindE2E:
                    // Each ear-to-ear label is built as the generic ear-to-ear text, then ": ",
                    // then the feature-specific text.
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_EarToEar) + ": " + UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_WindEarToEar);
                case AdjustmentClassType.MachineE2E:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_EarToEar) + ": " + UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_MachineEarToEar);
                case AdjustmentClassType.MusicE2E:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_EarToEar) + ": " + UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_MusicEarToEar);
                case AdjustmentClassType.DirectionalityE2E:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.F_MainMenu_EarToEar) + ": " + UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CO_Directionality);
                case AdjustmentClassType.FastCompressorStrength:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CO_FastCompressor);
                case AdjustmentClassType.SpatialAdaptation:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.A_CO_SpatialAdaptation);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Determines if the given directionality mode is Fixed.
        /// </summary>
        /// <param name="directionalityMode">The directionality mode to test.</param>
        /// <returns>True if the mode is Fixed, false otherwise.</returns>
        public static bool IsDirectionalityFixed(this DirectionalityMode directionalityMode)
        {
            // Only Omni and Directional count as fixed, and every other DirectionalityMode value
            // yields false.
            return directionalityMode == DirectionalityMode.Omni 
                || directionalityMode == DirectionalityMode.Directional;
        }

        /// <summary>
        /// Determines whether DNN SA is supported binaurally and is mismatched.
        /// </summary>
        /// <param name="currentSide">The current side.</param>
        /// <param name="leftFI">The left instrument.</param>
        /// <param name="rightFI">The right instrument.</param>
        /// <returns><c>true</c> if DNN SA is supported binaurally and is mismatched; otherwise, <c>false</c>.</returns>
        public static bool IsDnnSaSupportBinaurallyMismatched(FittingSide currentSide, IFittingInstrument leftFI, IFittingInstrument rightFI)
        {
            // A mismatch is only possible in a binaural fitting, so any single-side fitting
            // returns false.
            if (currentSide != FittingSide.Binaural)
            {
                return false;
            }

            // If either side has the Xceed CROS device type, the check is skipped and the method
            // reports no mismatch.
            if (leftFI.CrosDeviceType == CrosDeviceType.Xceed || rightFI.CrosDeviceType == CrosDeviceType.Xceed)
            {
                return false;
            }

            // The left side counts as supporting DNN spatial adaptation if any of its fitting
            // presets yields a non-null SpatialAdaptation bool adjustment. The loop keeps running
            // over the remaining presets after the first hit.
            bool isDnnSaSupportedInLeft = false;
            if (leftFI.VirtualHearingAid?.PresetConfiguration is not null)
            {
                foreach (var presetNumber in leftFI?.VirtualHearingAid.PresetConfiguration.FittingPresets)
                {
                    if (GetAdjustmentFromType<bool>(AdjustmentClassType.SpatialAdaptation, leftFI?.VirtualHearingAid, presetNumber) != null) 
                    {
                        isDnnSaSupportedInLeft = true;
                    }
                }
            }

            // The right side is evaluated with exactly the same per-preset test as the left.
            bool isDnnSaSupportedInRight = false;
            if (rightFI.VirtualHearingAid?.PresetConfiguration is not null)
            {
                foreach (var presetNumber in rightFI?.VirtualHearingAid.PresetConfiguration.FittingPresets)
                {
                    if (GetAdjustmentFromType<bool>(AdjustmentClassType.SpatialAdaptation, rightFI?.VirtualHearingAid, presetNumber) != null)
                    {
                        isDnnSaSupportedInRight = true;
                    }
                }
            }

            // The XOR is true only when exactly one side supports it. For example, left true and
            // right false gives true, while both true or both false gives false.
            return isDnnSaSupportedInLeft ^ isDnnSaSupportedInRight;
        }

        /// <summary>
        /// Gets the header string corresponding to the given adjustment class type.
        /// </summary>
        /// <param name="adjustmentClassType">Type of the adjustment class.</param>
        /// <param name="wtsp">The winning translation synonym provider.</param>
        /// <param name="instruments">The instruments.</param>
        /// <param name="crosTransmitterSide">The CROS transmitter side.</param>
        /// <param name="forSessionNotes">A value indicating whether this string will be used for session notes.</param>
        /// <returns>A pair of the header strings. The first is suitable for display, the second is suitable as a control key.</returns>
        public static (string, string) GetHeaderStringForClassType(
            AdjustmentClassType adjustmentClassType, 
            IWinningTranslatedSynonymProvider wtsp, 
            IReadOnlyPair<IFittingInstrument> instruments, 
            FittingSide crosTransmitterSide,
            bool forSessionNotes = false)
        {
            // This returns true when the instrument exposes the AEC ear-to-ear enabled adjustment
            // at all, whatever its current value. A null instrument, hearing aid or feature gives
            // false.
            static bool SupportsAecE2E(IFittingInstrument instrument)
            {
                return instrument?.VirtualHearingAid
                    ?.GetComponent<IAdvancedEnvironmentClassificationFeature>()?
                    .IsAdvancedEnvironmentClassificationEarToEarEnabled is not null;
            }

            // The unlinked titles are used only for a binaural pair with no CROS transmitter in
            // which both instruments expose the AEC ear-to-ear adjustment.
            bool AreAllAdjustmentsUnlinkedBinaural = false;
            if (instruments.SupportedSide == FittingSide.Binaural &&
                crosTransmitterSide == FittingSide.None &&
                SupportsAecE2E(instruments[Side.Right]) &&
                SupportsAecE2E(instruments[Side.Left]))
            {
                AreAllAdjustmentsUnlinkedBinaural = true;
            }

            // The arms are matched top to bottom, so for Directionality the session-notes key wins
            // over the unlinked title. For example, Directionality with forSessionNotes and
            // unlinked both true gives CODE_DIRECTIONALITY. FastCompressorStrength in session
            // notes takes its key from the first instrument's hearing aid. SMNR,
            // DirectionalityTime, the ear-to-ear types and FrequencyTranslation fall to null. wtsp
            // is not read anywhere in this method.
            ProFitStringEnums.ProFitStringKeys? key = adjustmentClassType switch
            {
                AdjustmentClassType.BinauralNoiseReduction when AreAllAdjustmentsUnlinkedBinaural => ProFitStringEnums.ProFitStringKeys.F_SideCutover_BinauralNoiseReductionTitleUnlinked,
                AdjustmentClassType.BinauralNoiseReduction => ProFitStringEnums.ProFitStringKeys.CO_BinauralNoiseReduction,
                AdjustmentClassType.Directionality when forSessionNotes => ProFitStringEnums.ProFitStringKeys.CODE_DIRECTIONALITY,
                AdjustmentClassType.Directionality when AreAllAdjustmentsUnlinkedBinaural => ProFitStringEnums.ProFitStringKeys.F_SideCutover_DirectionalityTitleUnlinked,
                AdjustmentClassType.Directionality => ProFitStringEnums.ProFitStringKeys.CO_DirectionalityTitle,
                AdjustmentClassType.FastCompressorStrength when forSessionNotes => NGTranslationUtils.GetFastCompressorLabelStringKey(instruments.FirstOrDefault()?.VirtualHearingAid),
                AdjustmentClassType.FastCompressorStrength => ProFitStringEnums.ProFitStringKeys.CO_FastCompressor,
                AdjustmentClassType.SpatialAdaptation when AreAllAdjustmentsUnlinkedBinaural => ProFitStringEnums.ProFitStringKeys.F_SideCutover_SpatialAdaptationTitleUnlinked,
                AdjustmentClassType.SpatialAdaptation => ProFitStringEnums.ProFitStringKeys.A_CO_SpatialAdaptation,
                AdjustmentClassType.Wind when AreAllAdjustmentsUnlinkedBinaural => ProFitStringEnums.ProFitStringKeys.CO_AdditionalWindNoiseReductionUnlinked,
                AdjustmentClassType.Wind => ProFitStringEnums.ProFitStringKeys.CO_WindNoiseMachine,
                AdjustmentClassType.Machine when AreAllAdjustmentsUnlinkedBinaural => ProFitStringEnums.ProFitStringKeys.F_SideCutover_MachineTitleUnlinked,
                AdjustmentClassType.Machine => ProFitStringEnums.ProFitStringKeys.CO_Machine,
                AdjustmentClassType.Music when AreAllAdjustmentsUnlinkedBinaural => ProFitStringEnums.ProFitStringKeys.F_SideCutover_MusicTitleUnlinked,
                AdjustmentClassType.Music => ProFitStringEnums.ProFitStringKeys.F_MainMenu_Music,
                AdjustmentClassType.MonauralNoiseReduction => ProFitStringEnums.ProFitStringKeys.CO_SpeechInNoise,
                AdjustmentClassType.Quiet => ProFitStringEnums.ProFitStringKeys.CO_Quiet,
                AdjustmentClassType.TransientNoiseReduction => ProFitStringEnums.ProFitStringKeys.CO_TransientNoiseReduction,
                _ => null
            };

            // When no key was found, the display text is "z" followed by the enum name, so SMNR
            // becomes "zSMNR".
            string text = key.HasValue ? UITranslator.GetString(key.Value) : $"z{adjustmentClassType}";
            // The control key uses the normalized form of the same string key, so the display text
            // can differ from it while the key stays fixed. The same "z" fallback is used when no
            // key exists.
            string control = key.HasValue ? UITranslator.GetNormalizedString(key.Value) : $"z{adjustmentClassType}";

            return new(text, control);
        }

        /// <summary>
        /// Gets the session notes details for a given adjustment class type.
        /// </summary>
        /// <param name="adjustmentClassType">The type of the adjustment.</param>
        /// <param name="wtsp">The WTSP.</param>
        /// <param name="instruments">The instruments.</param>
        /// <param name="crosTransmitterSide">The CROS transmitter side.</param>
        /// <param name="presetIndex">Index of the preset.</param>
        /// <returns>A filled out session notes details for the adjustment.</returns>
        public static SessionNotesAdjustmentDetails GetSessionNotesAdjustmentDetailsForClassType(
            AdjustmentClassType adjustmentClassType,
            IWinningTranslatedSynonymProvider wtsp,
            IReadOnlyPair<IFittingInstrument> instruments,
            FittingSide crosTransmitterSide,
            int presetIndex)
        {
            // The header is fetched with forSessionNotes set to true, so Directionality and
            // FastCompressorStrength use their session-notes keys. The adjustment kind is always
            // GenericPositionAdjustment, whatever class type is passed in.
            return SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
                SessionNotesAdjustment.GenericPositionAdjustment,
                GetHeaderStringForClassType(adjustmentClassType, wtsp, instruments, crosTransmitterSide, true),
                presetIndex);
        }
    }
}
