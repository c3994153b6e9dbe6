/*
 * Builds an option view model for an adjustment bound to a memory preset. It finds that preset's
 * environment in the environments feature by index, and it passes a trailing true flag that the
 * base factory never passes.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class IndexedMemoryOptionAdjustmentViewModelFactory<T> : OptionAdjustmentViewModelFactory<T>
    {
        public override OptionAdjustmentViewModel<T> CreateOptionAdjustmentViewModel(IFittingInstrument fi, OptionAdjustmentMediator<T> mediator, AdjustmentInfo<T> adjustmentInfo)
        {
            // A missing virtual hearing aid makes the whole chain null. Unlike the base factory,
            // this lookup ignores TracksPresetEnabled.
            var preset = fi.VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.Environments.IEnvironmentsFeature>().FeaturePresets[adjustmentInfo.PresetIndex]?.Environment;

            return new OptionAdjustmentViewModel<T>(mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment, ChoiceToolTipSource, Sorter, preset, true);
        }
    }
}
