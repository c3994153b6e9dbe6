/*
 * Hosts each dialog-style fitting view in a WPFFittingDialog. The constructor builds this dialog
 * and attaches a director, picked by view type, that supplies the dialog's content and behavior.
 * ShowDialog keeps a static depth counter shared by all instances. Real-time data is paused only
 * on the outermost show and resumed only when the depth falls back to zero. The graph display mode
 * is refreshed before the dialog opens and again after it closes. Dispose releases the dialog
 * before marking the view disposed.
 */
using System;
using System.CodeDom;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.Main.Directors;
using ProFit.Application.Main.Directors.Wpf;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Fitting view for all dialog fitting views.
    /// </summary>
    public class FittingDialogView : AbstractFittingView,
                                         IDialogView,
                                         INavigationResultProvider
    {
        /// <summary>
        /// WPF dialog WPFFittingDialog.
        /// </summary>
        WPFFittingDialog _dialog;

        /// <summary>
        /// Used to determine when a parent show dialog is calling child show dialog.
        /// </summary>
        private static int _ShowDialogDepth = 0;

        /// <summary>
        /// Ctor.
        /// </summary>
        public FittingDialogView(ProFitFittingController controller, FittingViewType viewType)
            : base(controller, viewType)
        {
            // The dialog is built at construction time, so a view type with no case in
            // CreateDialog throws here and no view object is made.
            _dialog = CreateDialog();
        }

        /// <summary>
        /// IView implementation for checking that this view supports a given view type.
        /// </summary>
        /// <param name="type">type of view</param>
        /// <returns>true if this is the view type, false if not</returns>
        public override bool IsViewType(object type)
        {
            // A view type from any other enum, or a non-enum value, is never a match.
            if (type is FittingViewType)
            {
                FittingViewType viewType = (FittingViewType)type;
                return viewType == this.ViewType;
            }
            return false;
        }

        public override bool SupportsFeature(FittingFeatures feature)
        {
            // Feature support is delegated entirely to the dialog shell, which has the director
            // attached.
            return _dialog.IsFeatureAvailable(feature);
        }

        /// <summary>
        /// Gets the navigation result.
        /// </summary>
        /// <remarks>
        /// Defaults to the navigation result of the underlying dialog (<see cref="WPFFittingDialog.Result"/>), but falls back
        /// to <see cref="NavigationResult.Succeeded"/> if not available.
        /// </remarks>
        public MVC.NavigationResult NavigationResult
        {
            get
            {
                // A null dialog, or a Result that is not a NavigationResult, both give Succeeded,
                // so callers always get a value.
                return _dialog?.Result is NavigationResult ? (NavigationResult)_dialog.Result : NavigationResult.Succeeded;
            }
        }

        /// <summary>
        /// IDialogView implementation for showing a fitting dialog.
        /// </summary>
        public void ShowDialog()
        {
            // With as, a controller of any other type becomes null, and the pause step below is
            // then skipped.
            ProFitFittingController controller = this.Controller as ProFitFittingController;

            // HACK: Shouldn't have to deal with this, but nested dialog show calls just go haywire with the real time PD visuals.
            if( _ShowDialogDepth == 0 && controller != null )
            {
                // A null mediator counts as no real-time request, so nothing is paused.
                if (controller.RealTimePresentationMediator?.IsRealTimeRequested ?? false)
                {
                    controller.RealTimePresentationMediator.PauseRealTimeData();
                }
            }
             // The depth rises after the outermost check. A nested call therefore sees a depth of
             // at least 1 and skips the pause. For example, the outer show goes 0→1 and pauses, a
             // nested show goes 1→2, its finally goes back to 1, and only the outer finally
             // reaches 0 and resumes.
             _ShowDialogDepth++;
            // The refresh is passed this view so the graph mode matches the dialog that is about
            // to open.
            controller.GraphDisplayModeMediator.RefreshGraphDisplayMode(this);

            try
            {
                // An aborted dialog is not shown again. If _dialog is null, the comparison with
                // true fails, and the ?. call then skips the show.
                if (_dialog?.Aborted != true)
                    _dialog?.ShowDialog();
            }
            finally
            {
                // This runs in finally so the depth is lowered even if the dialog throws.
                // Otherwise the counter would stay above zero, and later dialogs would never pause
                // or resume real-time data.
                _ShowDialogDepth--;
                if (_ShowDialogDepth == 0)
                {
                    if (controller.RealTimePresentationMediator?.IsRealTimeRequested ?? false)
                    {
                        controller.RealTimePresentationMediator.ResumeRealTimeData();
                    }
                }

                // Post-close actions run only for dialogs that implement IPostCloseActions, and
                // only after real-time data may have resumed.
                if (_dialog is IPostCloseActions postCloseDialog)
                {
                    postCloseDialog.PerformPostCloseActions();
                }

                // The second refresh happens only when the active view is a fitting view, so the
                // graph mode returns to that view's state.
                if (AppController.Instance.ActiveView is IFittingView fittingView)
                {
                    controller.GraphDisplayModeMediator.RefreshGraphDisplayMode(this);
                }
            }
        }

        /// <summary>
        /// Forces (calls internal method to close) the dialog's WPFFittingDialog.
        /// </summary>
        public void ForceClose()
        {
            // Closes the dialog from code instead of waiting for the user.
            _dialog.ForceClose();
        }

        /// <summary>
        /// Creates the dialog shell.
        /// </summary>
        private WPFFittingDialog CreateDialog()
        {
            // This list of view types must match the cases in CreateDirector. A type listed here
            // but missing there makes CreateDirector throw an ArgumentException.
            switch (this.ViewType)
            {
                case FittingViewType.DeviceUpdateView:
                case FittingViewType.DeviceReprogrammingView:
                case FittingViewType.AcousticOptionsView:
                case FittingViewType.MoreDSPOptionsView:
                case FittingViewType.AcousticAnalyzerView:
                case FittingViewType.SoundManagerView:
                case FittingViewType.AMPOptionsView:
                case FittingViewType.DeviceAccessSettingsView:
                case FittingViewType.SettingConflictResolutionView:
                case FittingViewType.IndicatorConflictResolutionView:
                case FittingViewType.SwapFitView:
                case FittingViewType.FormulaAndDeviceOrderConflictView:
                case FittingViewType.SoundEnhancementDetailsView:
                case FittingViewType.SoundManagerComfortDetailsView:
                case FittingViewType.AcousticAnalyzerDirectionalityDetailsView:
                case FittingViewType.ProfoundOptionsView:
                case FittingViewType.WirelessAccessoriesView:
                case FittingViewType.AccessoryPairingView:
                case FittingViewType.BluetoothPairingInstructionsView:
                case FittingViewType.AutoRealEarView:
                case FittingViewType.TinnitusWizardView:
                case FittingViewType.FastCompressorDetails:
                case FittingViewType.MidFrequencyManagementOptionsView:
                case FittingViewType.ScifSuiteView:
                case FittingViewType.AcousticModelUpdatedView:
                case FittingViewType.BluetoothCommunicationView:
                case FittingViewType.FbcSimulatedDataSelectorDialog:
                case FittingViewType.AutoFitSettingsView:
                    // The controller is cast to ProFitFittingController. The cast throws
                    // InvalidCastException if the view was built with any other controller type.
                    WPFFittingDialog wpfDialog = new WPFFittingDialog((ProFitFittingController)Controller);
                    // The director is set after the shell exists, because each director is given
                    // the shell instance to fill.
                    wpfDialog.Director = CreateDirector(wpfDialog, ViewType);
                    return wpfDialog;
            }

            // If an invalid dialog type is requested, Thow an exception
            throw new Exception($"Dialog view creation unimplemented for {ViewType.ToString()}");
        }

        /// <summary>
        /// Creates the dialog's director.  The director sets dialog content and behavior for a
        /// given dialog view type.
        /// </summary>
        /// <param name="wpfDialog">WPF dialog instance.</param>
        /// <param name="viewType">Fitting dialog view type.</param>
        private FittingDirector CreateDirector(WPFFittingDialog wpfDialog, FittingViewType viewType)
        {
            // Each view type maps to one director. Several types share a director class and differ
            // only in the arguments passed.
            switch (viewType)
            {
                case FittingViewType.DeviceUpdateView:
                case FittingViewType.DeviceReprogrammingView:
                    // Update and reprogramming share one director, which receives viewType to tell
                    // the two apart.
                    return new DeviceUpdateDirector(wpfDialog, viewType);

                case FittingViewType.AcousticOptionsView:
                    // Five view types share AcousticOptionsDirector and differ only in these four
                    // flags. Changing a flag changes that dialog's behavior without changing its
                    // view type.
                    return new AcousticOptionsDirector(wpfDialog, false, false, false, false);

                case FittingViewType.MoreDSPOptionsView:
                    return new AcousticOptionsDirector(wpfDialog, true, false, false, true);

                case FittingViewType.AcousticAnalyzerView:
                    return new AcousticOptionsDirector(wpfDialog, false, false, false, true);

                case FittingViewType.SoundManagerView:
                    return new AcousticOptionsDirector(wpfDialog, true, true, false, false);

                case FittingViewType.AMPOptionsView:
                    return new AcousticOptionsDirector(wpfDialog, true, false, true, false);

                case FittingViewType.DeviceAccessSettingsView:
                    return new DeviceAccessSettingsDirector(wpfDialog);

                case FittingViewType.SettingConflictResolutionView:
                    return new WirelessSettingConflictResolutionDirector(wpfDialog);

                case FittingViewType.IndicatorConflictResolutionView:
                    return new IndicatorConflictResolutionDirector(wpfDialog);

                case FittingViewType.SwapFitView:
                    return new SwapFitDirector(wpfDialog);

                case FittingViewType.FormulaAndDeviceOrderConflictView:
                    return new FittingFormulaConflictResolutionDirector(wpfDialog);

                case FittingViewType.SoundEnhancementDetailsView:
                    return new SoundEnhancementDetailsDirector(wpfDialog);

                case FittingViewType.SoundManagerComfortDetailsView:
                    return new SoundManagerComfortDetailsDirector(wpfDialog);

                case FittingViewType.AcousticAnalyzerDirectionalityDetailsView:
                    return new AcousticAnalyzerDirectionalityDetailsDirector(wpfDialog);

                case FittingViewType.ProfoundOptionsView:
                    return new DSLIOOptionsDirector(wpfDialog);

                case FittingViewType.BluetoothPairingInstructionsView:
                    // The flag is computed with Either over the fitting instruments, testing
                    // whether a virtual hearing aid's accessories feature has a non-null
                    // microphone-level-while-streaming setting. The ?. chain makes a missing aid,
                    // feature or accessory set count as false.
                    return new ParisBluetoothPairingInstructionsDirector(wpfDialog, viewType,
                        Model.FittingInstruments.Either(
                            (fi, side) => fi.VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.Accessories.IAccessoriesFeature>()?.BleNonPairableAccessories?.AidMicrophoneLevelDuringStreaming != null));

                case FittingViewType.AccessoryPairingView:
                    return new LEAudioAccessoryPairingInstructionsDirector(wpfDialog, viewType);

                case FittingViewType.AutoRealEarView:
                    return new AutoRealEarDirector(wpfDialog);

                case FittingViewType.TinnitusWizardView:
                    return new TinnitusFittingWizardDirector(wpfDialog);
 
                case FittingViewType.FastCompressorDetails:
                    return new FastCompressorDetailsDirector(wpfDialog);

                case FittingViewType.MidFrequencyManagementOptionsView:
                    return new MidFrequencyManagementSettingsDirector(wpfDialog);

                case FittingViewType.ScifSuiteView:
                    return new ScifModeDirector(wpfDialog);

                case FittingViewType.AcousticModelUpdatedView:
                    return new AcousticModelUpdatedDirector(wpfDialog);

                case FittingViewType.BluetoothCommunicationView:
                    return new BluetoothCommunicationDirector(wpfDialog);

                case FittingViewType.AutoFitSettingsView:
                    return new AutoFitSettingsDialogDirector(wpfDialog);

                case FittingViewType.FbcSimulatedDataSelectorDialog:
                    return new FbcSimulatedDataSelectorDialogDirector(wpfDialog);
            }

            // Reached only for a type that CreateDialog accepted but that has no case here.
            throw new ArgumentException("Unable to create fitting dialog director for view type " + viewType.ToString());
        }

        #region IDisposable Members

        /// <summary>
        /// The dialog is disposed only once, even if Dispose is called again. base.Dispose then
        /// sets IsDisposed.
        /// </summary>
        public override void Dispose()
        {
            if (!_dialog.IsDisposed)
            {
                _dialog.Dispose();
            }

            base.Dispose();
        }

        #endregion
    }
}
