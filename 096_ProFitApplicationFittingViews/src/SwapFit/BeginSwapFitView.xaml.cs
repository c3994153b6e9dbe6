/*
 * Pairs a WPF view with the view model for the opening step of the swap-fit wizard. The view model
 * is exported through MEF as a non-shared part, so each import gets a fresh instance built from
 * the shared SwapFitWizardData and the fitting context. Its constructor reads the swap side and
 * smart-copy side once and fixes the localized main and sub instruction texts, so later changes to
 * the wizard data do not alter what this step shows. As a wizard step it can be cancelled and
 * moved forward from but not back.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Globalization;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.SwapFit;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;

namespace ProFit.Application.FittingViews.SwapFit {
    /// <summary>
    /// Interaction logic for BeginSwapFitView.xaml
    /// </summary>
    public partial class BeginSwapFitView : UserControl {
        public BeginSwapFitView() {
            InitializeComponent();
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BeginSwapFitViewModel : BinauralFittingViewModel, ISwapFitWizardViewModel {
        private readonly SwapFitWizardData _wizardData;

        [ImportingConstructor]
        public BeginSwapFitViewModel(SwapFitWizardData wizardData, IFittingViewModelContext context) : base(context) {
            _wizardData = wizardData;

            // SwapFitSide is getter-only, so it can be assigned only here; its value is copied
            // from the wizard data at construction.
            SwapFitSide = _wizardData.SwapFitSide;

            MainInstructionsText = SwapFitSide == FittingSide.Left
                ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringSwapInstructionsMainLeft)
                : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringSwapInstructionsMainRight);

            // The sub text depends on both sides: when smart copy is from the right, one of two
            // fixed strings is picked by the swap side; otherwise the format string gets the
            // smart-copy side and the value of OtherSide() on it as its first and second
            // arguments.
            if (_wizardData.SmartCopySide == FittingSide.Right) {
                InstructionsSubText = SwapFitSide == FittingSide.Left
                    ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringSwapInstructionsSubLeftRight)
                    : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringSwapInstructionsSubRightRight);
            } else {
                InstructionsSubText = String.Format(CultureInfo.CurrentCulture,
                                                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringSwapInstructionsSubNonBinaural),
                                                    _wizardData.SmartCopySide,
                                                    _wizardData.SmartCopySide.OtherSide());
            }
        }

        /// <summary>
        /// Plain auto-properties with no change notification of their own; they are set once in the
        /// constructor, so a bound view sees their construction-time values.
        /// </summary>
        public string MainInstructionsText { get; set; }
        public string InstructionsSubText { get; set; }

        #region IWizardViewModel
        public bool CanBeCanceled { get { return true; } }
        public bool CanGoForward { get { return true; } }
        public bool CanGoBack { get { return false; } }
        public string Title { get { return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringSwapWizardTitle); } }
        public string ForwardText { get { return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StringStart); } }

        public bool IsWaitingForGoForwardNotification { get { return false; } }

        /// <summary>
        /// GoForward is empty, so moving on from this step runs no action in this class.
        /// </summary>
        public void GoForward() {}

        #endregion

        #region ISwapFitWizardViewModel
        public FittingSide SwapFitSide { get; }
        /// <summary>
        /// This step does not show the swap-fit progress display.
        /// </summary>
        public bool ShowSwapFitProgress {
            get { return false; }
        }
        #endregion
    }
}
