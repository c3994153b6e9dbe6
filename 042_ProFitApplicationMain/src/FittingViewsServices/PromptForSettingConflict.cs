/*
 * Detects and asks about conflicts between frequency lowering (frequency translation) and two
 * other hearing-aid settings: binaural speech-in-noise gain reduction (BNR) and DNN-based spatial
 * adaptation. The Is... checks walk each fitting instrument's virtual hearing aid down to a
 * feature preset's adjustment. Some read at the memory index the current-memory provider gives;
 * others read at an index the caller passes. Callers use those results to decide whether to
 * prompt. The two Prompt methods show a yes/no warning box, record the answer in telemetry and
 * return true when Yes was pressed.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Controls.CustomMessageCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using ProFit.DataTracking;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework;

namespace ProFit.Application.Main.FittingViewsServices
{
    [Export(typeof(IPromptForSettingConflict))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PromptForSettingConflict : IPromptForSettingConflict
    {
        /// <summary>
        /// Source of the fitting instruments read on every check; nothing is cached here, so each
        /// call sees the model's current instruments.
        /// </summary>
        private readonly FittingModel _fittingModel;
        /// <summary>
        /// Gives the memory index used by IsConflictingSettingEnabled and
        /// IsSpatialAdaptationAvailable; the other two checks take their index as an argument
        /// instead.
        /// </summary>
        private readonly ICurrentMemoryIndexProvider _currentPresetProvider;

        [ImportingConstructor]
        public PromptForSettingConflict(FittingModel fittingModel, ICurrentMemoryIndexProvider currentMemoryProvider)
        {
            _fittingModel = fittingModel;
            _currentPresetProvider = currentMemoryProvider;
        }

        /// <summary>
        /// Asks whether frequency lowering should win over the conflicting settings. Only the first
        /// matching branch sets the message, so order matters: the case with both BNR and DNN
        /// spatial adaptation is tested before either alone, and noise reduction is tested last.
        /// </summary>
        public bool PromptUserToChangeConflictingSettings(IEnumerable<AdjustmentClassType> conflictingAdjustmentTypes)
        {
            string promptMessage = null;
            string yesButton = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_LabelYes);
            string noButton = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_LabelNo);
            string title = "";
            string telemetryMessage = null;

            // Example: a list holding both BinauralSpeechInNoiseGainReducer and
            // DnnSpatialAdaptation takes this branch and shows the combined message, not the
            // BNR-only one.
            if (conflictingAdjustmentTypes.Contains(AdjustmentClassType.BinauralSpeechInNoiseGainReducer) &&
                conflictingAdjustmentTypes.Contains(AdjustmentClassType.DnnSpatialAdaptation))
            {
                promptMessage = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FrequencyTranslation_Lowering_Both_Conflict);
                telemetryMessage = "Frequency Translation Chosen";
            }
            else if (conflictingAdjustmentTypes.Contains(AdjustmentClassType.BinauralSpeechInNoiseGainReducer))
            {
                promptMessage = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FrequencyTranslation_Lowering_BNR_Conflict);
                telemetryMessage = "Frequency Translation Enable attempted while BNR is enabled";
            }
            else if (conflictingAdjustmentTypes.Contains(AdjustmentClassType.DnnSpatialAdaptation))
            {
                promptMessage = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FrequencyTranslation_Lowering_DnnSpatial_Conflict);
                telemetryMessage = "Frequency Translation Enable attempted while Dnn Spatial Adaptation is enabled";
            }
            else if (conflictingAdjustmentTypes.Contains(AdjustmentClassType.NoiseReduction))
            {
                promptMessage = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Noise_Reduction_Frequency_Reduction_Enabled);
                telemetryMessage = "Frequency Translation Enable attempted while Dnn Spatial Adaptation is enabled";
                title = title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dont_Show_Again);
            }

            // The box's result is compared with the translated Yes text; any other result, No
            // included, yields false.
            bool userChoseFrequencyLowering =
                SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                    promptMessage,
                    title,
                    yesButton,
                    true,
                    noButton,
                    false,
                    icon: CustomMessageBoxIcon.Warning,
                    automationID: "FrequencyLoweringTurnedOnConflictResponseDialog") == yesButton;

            // Logged after the dialog closes, so the record carries the branch's message together
            // with the actual Yes or No answer.
            TrackData.TrackFrequencyTranslationConflict(telemetryMessage, userChoseFrequencyLowering ? "Yes" : "No");
            return userChoseFrequencyLowering;
        }

        /// <summary>
        /// Asks whether to turn on the conflicting setting (DNN spatial adaptation or BNR) at the
        /// cost of frequency lowering. True means the user chose the conflicting setting.
        /// </summary>
        public bool PromptUserToChangeFrequencyLowering(AdjustmentClassType changingAdjustmentType)
        {
            string yesButton = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_LabelYes);
            string noButton = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Simple_LabelNo);
            string promptMessage = null;
            string telemetryConflictMessage = null;
            string telemetryResponseMessage = null;

            // Each case sets the prompt text, the conflict text for telemetry and the text logged
            // when Yes is chosen.
            switch (changingAdjustmentType)
            {
                case AdjustmentClassType.DnnSpatialAdaptation:
                    promptMessage = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FrequencyTranslation_Lowering_DnnSpatial_Off);
                    telemetryConflictMessage = "Dnn Spatial Adaptation Enable attempted while Frequency Translation is enabled";
                    telemetryResponseMessage = "Spatial Adaptation Chosen";
                    break;
                case AdjustmentClassType.BinauralSpeechInNoiseGainReducer:
                    promptMessage = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FrequencyTranslation_Lowering_BNR_Off);
                    telemetryConflictMessage = "BNR Enable attempted while Frequency Translation is enabled";
                    telemetryResponseMessage = "BNR Chosen";
                    break;
            }

            bool userChoseConflictingSetting =
                SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                    promptMessage,
                    string.Empty,
                    yesButton,
                    true,
                    noButton,
                    false,
                    icon: CustomMessageBoxIcon.Warning,
                    automationID: "FrequencyLoweringConflictResponseDialog")
                    == yesButton;

            // A No answer is logged as Frequency Translation Chosen, because frequency lowering is
            // kept in that case.
            TrackData.TrackFrequencyTranslationConflict(
                telemetryConflictMessage,
                userChoseConflictingSetting ? telemetryResponseMessage : "Frequency Translation Chosen");
            return userChoseConflictingSetting;
        }

        /// <summary>
        /// Checks one side at the current memory for the two settings that clash with frequency
        /// lowering. A missing virtual hearing aid, feature or adjustment makes the ?. chain yield
        /// null, and that is treated as off. The out list is always a fresh list, empty when
        /// nothing clashes, and the method returns true when the list has any entry.
        /// </summary>
        public bool IsConflictingSettingEnabled(Side singleSide, out IList<AdjustmentClassType> conflictingAdjustmentTypes)
        {
            IAdjustment<bool> binauralSpeechGainReductionEnabled = _fittingModel.FittingInstruments[singleSide].VirtualHearingAid?.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.FeaturePresets[_currentPresetProvider.CurrentMemoryIndex]?.IsBinauralSpeechInNoiseGainReductionEnabled;
            IAdjustment<bool> dnnSpatialEnabled = _fittingModel.FittingInstruments[singleSide].VirtualHearingAid?.GetComponent<IDirectionalityFeature>()?.FeaturePresets[_currentPresetProvider.CurrentMemoryIndex]?.IsDnnBasedSpatialAwarenessEnabled;

            conflictingAdjustmentTypes = new List<AdjustmentClassType>();
            if (binauralSpeechGainReductionEnabled != null && binauralSpeechGainReductionEnabled.Position)
            {
                conflictingAdjustmentTypes.Add(AdjustmentClassType.BinauralSpeechInNoiseGainReducer);
            }
            if (dnnSpatialEnabled?.Position == true)
            {
                conflictingAdjustmentTypes.Add(AdjustmentClassType.DnnSpatialAdaptation);
            }

            return conflictingAdjustmentTypes.Count() > 0;
        }

        /// <summary>
        /// True when any fitting instrument has frequency translation on at the given preset; the
        /// == true comparison turns a null from a missing aid or feature into false.
        /// </summary>
        public bool IsFrequencyLoweringEnabled(int presetIndex)
        {
            return _fittingModel.FittingInstruments.Any(fi =>
                fi.VirtualHearingAid?.GetComponent<IFrequencyTranslationFeature>()?.FeaturePresets[presetIndex]?.IsFrequencyTranslationEnabled.Position == true);
        }

        /// <summary>
        /// True only when every instrument exposes the DNN spatial adjustment at the current
        /// memory, whatever its value; the loop stops at the first instrument where it is missing.
        /// With no instruments at all, the result stays true.
        /// </summary>
        public bool IsSpatialAdaptationAvailable()
        {
            bool spatialAdaptationAvailable = true;
            foreach (IFittingInstrument fi in _fittingModel.FittingInstruments)
            {
                IAdjustment<bool> dnnSpatialEnabled = fi.VirtualHearingAid?.GetComponent<IDirectionalityFeature>()?.FeaturePresets[_currentPresetProvider.CurrentMemoryIndex]?.IsDnnBasedSpatialAwarenessEnabled;
                if (dnnSpatialEnabled is null)
                {
                    spatialAdaptationAvailable = false;
                    break;
                }
            }

            return spatialAdaptationAvailable;
        }

        /// <summary>
        /// Same pattern as IsFrequencyLoweringEnabled, for DNN spatial awareness: true when any
        /// instrument has it on at the given memory, with missing pieces counted as off.
        /// </summary>
        public bool IsSpatialAdaptationEnabled(int memoryIndex)
        {
            return _fittingModel.FittingInstruments.Any(fi =>
               fi.VirtualHearingAid?.GetComponent<IDirectionalityFeature>()?.FeaturePresets[memoryIndex]?.IsDnnBasedSpatialAwarenessEnabled?.Position == true);
        }
    }
}
