using System;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Increase Noise Removal (Quiet Noise)
    /// </summary>
    public class IncreaseQuietNoiseControlFeatureAction : IExpertAssistantAction
    {
        #region Fields
        /// <summary>
        /// Set once in the constructor and never replaced, so every Apply call works on the same
        /// virtual hearing aid.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;
        #endregion

        #region Constructor
        /// <summary>
        /// Create a new instance of the IncreaseQuietNoiseControlFeatureAction class.
        /// </summary>
        /// <param name="vha">The virtual hearing aid to apply actions to.</param>
        public IncreaseQuietNoiseControlFeatureAction(IVirtualHearingAid vha)
        {
            // The value is stored without a null check; a null only fails later, inside Apply.
            _virtualHearingAid = vha;
        }
        #endregion

        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => DORMEREX2StringKeys.ExpertAssistantSR109IncreaseNoiseRemovalQuiet.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey =>
            DORMEREX2StringKeys.ExpertAssistantSR109IncreaseNoiseRemovalQuietUndo.ToString();

        /// <summary>
        /// Determine whether the action can be applied to the virtual hearing aid.
        /// </summary>
        public bool CanApply => true;

        /// <summary>
        /// Determines if we apply the action binaurally
        /// </summary>
        public bool ApplyBinaurally => true;

        #endregion

        #region Expert Assistant Action Methods

        /// <summary>
        /// Checks if the action can be applied to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to check.</param>
        /// <returns>True if the preset can be changed.</returns>
        public bool IsAvailableForPreset(int presetIndex)
        {
            // Every program is offered this step with no per-program condition.
            return true;
        }

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Passes -1 although this step increases noise removal; the decrease step passes +1,
            // so the pair is inverted against their names and must stay opposite.
            return ExpertAssistantCommonFunctions.QuietGainReductionAdjustmentOffset(_virtualHearingAid, presetIndex, -1);
        }

        #endregion


        #region Helper functions
        #endregion

    }
}
