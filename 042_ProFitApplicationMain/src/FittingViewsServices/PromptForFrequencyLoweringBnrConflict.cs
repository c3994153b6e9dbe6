/*
 * Detects and settles the clash between the BNR setting and frequency translation on the fitted
 * instruments. The IsBnrEnabled and IsFrequencyLoweringEnabled methods read each feature's enabled
 * position from an instrument's virtual hearing aid, using the preset index from the injected
 * memory index provider unless one is passed in. The two prompt methods show a two-button dialog,
 * record the choice through TrackData and return true when the user keeps the feature that the
 * tracked text describes as already enabled.
 */
using System.Linq;
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Application.Main.FittingViewsServices
{
    /// <summary>
    /// With the NonShared creation policy, MEF builds a separate instance for each import rather
    /// than sharing one.
    /// </summary>
    [Export(typeof(IPromptForFrequencyLoweringBnrConflict))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PromptForFrequencyLoweringBnrConflict : IPromptForFrequencyLoweringBnrConflict
    {
        readonly FittingModel _fittingModel;
        readonly ICurrentMemoryIndexProvider _currentPresetProvider;

        /// <summary>
        /// MEF calls this constructor and supplies both dependencies, which are then kept for the
        /// lifetime of the instance.
        /// </summary>
        [ImportingConstructor]
        public PromptForFrequencyLoweringBnrConflict(FittingModel fittingModel, ICurrentMemoryIndexProvider currentMemoryProvider)
        {
            _fittingModel = fittingModel;
            _currentPresetProvider = currentMemoryProvider;
        }

        /// <summary>
        /// Returns true when the frequency translation button is chosen. Any other returned string
        /// gives false.
        /// </summary>
        public bool PromptUserToChangeBnr()
        {
            string dialogPrompt = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingView_FrequencyLowering_BNR_Conflict);
            string bnrButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingView_FrequencyLowering_BNR_Conflict_BnRButton);
            string frequencyTranslationButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingView_FrequencyLowering_BNR_Conflict_FrequencyTranslationButton);
            // The result is found by comparing the returned string with a translated button label,
            // so the two labels must differ. If they were equal, both buttons would count as a
            // frequency translation choice.
            bool ft = SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                dialogPrompt,
                string.Empty,
                frequencyTranslationButtonText, true,
                bnrButtonText,
                false,
                CustomMessageBoxIcon.None,
                "FrequencyLoweringBnrConflictResponseDialog",
                null) == frequencyTranslationButtonText;

			TrackData.TrackBNRFrequencyTranslationConflict("BNR Enable attempted while Frequency Translation is enabled", ft ? "Frequency Translation Chosen" : "BNR Chosen");

            return ft;
        }

        public bool PromptUserToChangeFrequencyLowering()
        {
            string dialogPrompt = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingView_FrequencyLowering_BNR_Conflict);
            string bnrButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingView_FrequencyLowering_BNR_Conflict_BnRButton);
            string frequencyTranslationButtonText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingView_FrequencyLowering_BNR_Conflict_FrequencyTranslationButton);
            // Mirrors PromptUserToChangeBnr with the buttons swapped. Here true means the BNR
            // button was chosen.
            bool bnr = SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                dialogPrompt, 
                string.Empty,
                bnrButtonText, true,
                frequencyTranslationButtonText, 
                false, 
                CustomMessageBoxIcon.None,
                "BnrFrequencyLoweringConflictResponseDialog",
                null) == bnrButtonText;

			TrackData.TrackBNRFrequencyTranslationConflict("Frequency Translation Enable attempted while BNR is enabled", bnr ? "BNR Chosen" : "Frequency Translation Chosen");

			return bnr;
        }

        public bool IsBnrEnabled(Side singleSide)
        {
            // The null-conditional chain yields null when the side's instrument has no virtual
            // hearing aid, lacks the classification feature, or has a null preset at the current
            // memory index.
            bool? isEnabled = _fittingModel.FittingInstruments[singleSide].VirtualHearingAid?
                .GetComponent<PRINOZO.VirtualFitting.Features.AEC.IAdvancedEnvironmentClassificationFeature>()?
                .FeaturePresets[_currentPresetProvider.CurrentMemoryIndex]?
                .IsBinauralSpeechInNoiseGainReductionEnabled.Position;
            // A null result counts as disabled, so a missing feature reads as false.
            return isEnabled != null && (bool)isEnabled;
        }

        public bool IsFrequencyLoweringEnabled(int presetIndex)
        {
            // True if any fitted instrument has frequency translation enabled at presetIndex. An
            // empty instrument collection, or a null anywhere in the chain, does not count,
            // because null == true is false.
            return _fittingModel.FittingInstruments.Any(fi => fi.VirtualHearingAid?
                .GetComponent<PRINOZO.VirtualFitting.Features.FrequencyTranslation.IFrequencyTranslationFeature>()?
                .FeaturePresets[presetIndex]?
                .IsFrequencyTranslationEnabled.Position == true);
        }

        public bool IsFrequencyLoweringEnabled()
        {
            return IsFrequencyLoweringEnabled(_currentPresetProvider.CurrentMemoryIndex);
        }

    }
}
