/*
 * Pairs a WPF view with the view model for the final step of the swap-fit wizard. The view model
 * takes the shared SwapFitWizardData and the fitting context, and fixes a localized success
 * message by the swap side at construction. A CROS pairing warning is recomputed on each read from
 * the current instruments and the saved session data. As a wizard step it cannot be cancelled or
 * go back, only forward, and it shows swap-fit progress.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.SwapFit {
    /// <summary>
    /// Interaction logic for CompleteSwapFitView.xaml
    /// </summary>
    public partial class CompleteSwapFitView : UserControl {
        public CompleteSwapFitView() {
            InitializeComponent();
        }
    }

    public class CompleteSwapFitViewModel : BinauralFittingViewModel, ISwapFitWizardViewModel {
        private readonly SwapFitWizardData _wizardData;

        public CompleteSwapFitViewModel(SwapFitWizardData wizardData, IFittingViewModelContext context) : base(context) {
            _wizardData = wizardData;

            this.SwapFitSucceededMessage = wizardData.SwapFitSide == FittingSide.Left
                ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringSwapInstructionsCompleteLeft)
                : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringSwapInstructionsCompleteRight);
        }

        public string SwapFitSucceededMessage { get; }

        public bool ShowCROSPairingWarning {
            get {
                // True if any current instrument's virtual hearing aid supports CROS; a null
                // instrument yields a null aid through the null-conditional access.
                var anyInstCROS = Instruments.Any(fi => (fi?.VirtualHearingAid).SupportsCros());
                // Because of the short-circuit, this second scan runs only when some instrument
                // supports CROS.
                var anyArmCROS = anyInstCROS && Instruments.Any(fi => (fi?.VirtualHearingAid).IsCrosDevice());
                var anySavedCros = _wizardData.SavedSessionData.Any(aid => aid.MarketedHearingAidController.HearingAidController.VirtualHearingAid.IsCrosDevice());

                // The warning shows when a current instrument is a CROS device while CROS support
                // is present, or when the saved session held a CROS device and some current
                // instrument supports CROS; with no CROS support on any current instrument the
                // result is false whatever was saved.
                return anyArmCROS || (anySavedCros && anyInstCROS);
            }
        }

        #region IWizardViewModel
        public bool CanBeCanceled { get { return false; } }
        public bool CanGoForward { get { return true; } }
        public bool CanGoBack { get { return false; } }
        public string Title { get { return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringSwapWizardFinalStatusTitle); } }
        public string ForwardText { get { return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringDone); } }

        public bool IsWaitingForGoForwardNotification { get { return false; } }

        public void GoForward() { }

        #endregion

        #region ISwapFitWizardViewModel
        /// <summary>
        /// Reads through to the wizard data on each call instead of copying the side at
        /// construction.
        /// </summary>
        public FittingSide SwapFitSide { get { return _wizardData.SwapFitSide; } }
        public bool ShowSwapFitProgress {
            get { return true; }
        }
        #endregion
    }
}
