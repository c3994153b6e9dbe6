/*
 * Exposes one side's manual acclimation state to the view by asking the parent view model for that
 * side's gain acclimation feature on every read. A missing feature reads as extra gain unsupported
 * and automatic mode off. UpdateUI announces all three properties again so bindings fetch fresh
 * values.
 */
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using IReadOnlyPositionMapExt = PRINOZO.VirtualFitting.Features.Framework.PositionMaps.IReadOnlyPositionMap<PRINOZO.VirtualFitting.Features.GainAcclimation.GainExperience>;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    public class ManualAcclimationSingleSideViewModel : PropertyChangedViewModel
    {
        #region Member Variables

        private ManualAcclimationViewModel _parentViewModel;
        private FittingSide _side;

        #endregion

        #region Construction and Destruct

        public ManualAcclimationSingleSideViewModel(ManualAcclimationViewModel parentViewModel, FittingSide side)
        {
            _parentViewModel = parentViewModel;
            _side = side;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The feature is not cached, so one the parent swaps in is picked up on the next read.
        /// </summary>
        private IGainAcclimationFeature Feature => _parentViewModel.GetGainAcclimationFeatureForSide(_side);

        public bool IsTransitionSupported => true;

        public bool IsExtraGainSupported
        {
            get
            {
                IGainAcclimationFeature feature = Feature;

                if (feature == null)
                {
                    return false;
                }

                // Extra gain counts as supported when the experience level's position map contains
                // a position for GainExperience.ExtraGain.
                return feature.ManualGainAcclimation.ExperienceLevel.PositionMap.ContainsPosition(GainExperience.ExtraGain);
            }
        }

        public bool AutoAccIsOn => Feature?.IsInAutomaticMode ?? false;

        #endregion

        #region Internal

        internal void UpdateUI()
        {
            OnPropertyChanged(nameof(IsExtraGainSupported));
            OnPropertyChanged(nameof(IsTransitionSupported));
            OnPropertyChanged(nameof(AutoAccIsOn));
        }

        #endregion

    }
}
