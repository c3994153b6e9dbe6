using System;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Decrease Noise Removal (Quiet Noise)
    /// </summary>
    public class DecreaseQuietNoiseControlFeatureAction : IExpertAssistantAction
    {
        #region Fields
        /// <summary>
        /// Set once in the constructor and never replaced, so every Apply call works on the same
        /// virtual hearing aid this action was built with.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;
        #endregion

        #region Constructor
        /// <summary>
        /// Create a new instance of the DecreaseQuietNoiseControlFeatureAction class.
        /// </summary>
        /// <param name="vha">The virtual hearing aid to apply actions to.</param>
        public DecreaseQuietNoiseControlFeatureAction(IVirtualHearingAid vha)
        {
            // The value is stored as given with no null check, so a null here only shows up later
            // as an exception inside Apply.
            _virtualHearingAid = vha;
        }
        #endregion

        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => DORMEREX2StringKeys.ExpertAssistantSR109DecreaseNoiseRemovalQuiet.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => DORMEREX2StringKeys.ExpertAssistantSR109DecreaseNoiseRemovalQuietUndo.ToString();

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
            // Every program is offered this step; the helper called in Apply alone decides what
            // changes.
            return true;
        }

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // The offset is +1 even though this step decreases noise removal, while the matching
            // increase step passes -1; the sign is inverted against the name, so keep the pair
            // opposite if either one changes.
            return ExpertAssistantCommonFunctions.QuietGainReductionAdjustmentOffset(_virtualHearingAid, presetIndex, 1);
        }

        #endregion


        #region Helper functions
        #endregion

    }
}
