/*
 * Constant flags for one ear of the manual acclimation preview: transition and extra gain are
 * supported and automatic acclimation is off.
 */
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    public class ManualAcclimationSingleSideDesignTimeViewModel : PropertyChangedViewModel
    {
        public bool IsTransitionSupported => true;
        public bool IsExtraGainSupported => true;
        public bool AutoAccIsOn => false;
    }
}
