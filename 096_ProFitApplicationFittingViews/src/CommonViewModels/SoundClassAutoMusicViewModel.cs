/*
 * Supplies slider labels for auto sound classes. It picks the right or left adjustment from the
 * originating side and looks up the environment of the current preset on the right-forced
 * instrument. When that adjustment is disabled, the label at its current value reads as not
 * available for the Music environment, and every other position shows the performance string.
 * Enabled adjustments fall back to the base labels.
 */
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingLogicCore;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using ProFit.Framework.Components;
using System;
using System.ComponentModel.Composition;
using System.Text;
using ProFitStringEnums;


namespace ProFit.Application.FittingViews.CommonViewModels
{
    // For auto sound classes (Auto, Auto Noise & Auto Music) that only have a Left & Right adjustments
    public class SoundClassAutoMusicViewModel : SoundClassViewModel
    {
        /// <summary>
        /// The string is translated once per instance, when the view model is created.
        /// </summary>
        readonly string _notAvailableString = UITranslator.GetString(ProFitStringKeys.General_NotAvailable);

        public SoundClassAutoMusicViewModel(SupportedSideAdjustmentFittingViewModel parentViewModel, IWinningTranslatedSynonymProvider wtsp)
                : base(parentViewModel, wtsp) { }

        protected override string PositionToLabelConverter(FittingSide originatingSide, FittingSide currentSide, double val)
        {
            IPositionAdjustmentViewModel headvm;

            // Setup tooltip based on Left/Right adjustment
            if (originatingSide == FittingSide.Right)
            {
                headvm = SoundClassAdjustment.RightAdjustment;
            }
            else
            {
                headvm = SoundClassAdjustment.LeftAdjustment;
            }

            // For auto sound classes no distinction is made between Left or Right sides
            var fittingInstrument = ParentViewModel.GetInstrument(originatingSide.ForceMonaural(Side.Right));
            // If there is no virtual hearing aid or no environments feature, the null-conditional
            // chain yields null. The Music comparison is then false.
            var environmentName = fittingInstrument.VirtualHearingAid?
                .GetComponent<IEnvironmentsFeature>()?
                .FeaturePresets[fittingInstrument.CurrentPresetIndex].Environment.Position;

            bool IsSoundClassMusic = (environmentName == EnvironmentName.Music);
            // Convert.ToInt32 rounds half to even, so 2.5 becomes position 2.
            int position = Convert.ToInt32(val);

            // A null adjustment or an enabled adjustment skips this branch and uses the base
            // converter.
            if (headvm != null && !headvm.IsEnabled)
            {
                if ((position == headvm.Value) && IsSoundClassMusic)
                    return _notAvailableString;
                else return headvm.GetPerformanceStringForPosition(position);
            }

            return base.PositionToLabelConverter(originatingSide, currentSide, val);
        }
    }
}
