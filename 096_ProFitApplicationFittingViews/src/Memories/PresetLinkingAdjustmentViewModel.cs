/*
 * Boolean adjustment view model that passes every constructor argument, including the optional
 * preset environment adjustment, unchanged to its base and differs only in the parent-memory
 * check.
 */
namespace ProFit.Application.FittingViews.Memories
{
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using ProFit.Application.FittingViews.AdjustmentBinding;
    using ProFit.Framework.Components;

    internal class PresetLinkingAdjustmentViewModel : BooleanAdjustmentViewModel
    {
        public PresetLinkingAdjustmentViewModel(
            BooleanAdjustmentMediator mediator,
            FittingSide side,
            IAdjustment<bool> boolAdj,
            string name,
            GetToolTip<bool> getToolTip,
            IAdjustment<EnvironmentName>? presetEnvironmentAdjustment = null)
            : base(mediator, side, boolAdj, name, getToolTip, presetEnvironmentAdjustment)
        {
        }

        /// <summary>
        /// Always reports the parent memory as not disabled, whatever preset environment adjustment
        /// was passed in.
        /// </summary>
        protected override bool IsParentMemoryDisabled()
        {
            return false;
        }
    }
}
