/*
 * Watches receiver-present events from each side's device model, rereads that side's receiver on a
 * background task, and acts on pending receiver changes on the UI thread. When processing is
 * enabled, a change is handed to the side's receiver change manager if the acoustic options or
 * swap fit view is open; otherwise the app navigates to acoustic options and leaves the session if
 * that navigation is cancelled. Processing starts disabled, so EnableRIDChangeProcessing must be
 * called first, and Dispose turns it off and detaches the handlers.
 */
namespace ProFit.Application.Main.Managers
{
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    using PRINOZO.Common.ComponentFramework.Data;

    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.MVC;
    using ProFit.Application.MVC.Controllers;
    using ProFit.Framework.Communications;
    using ProFit.Framework.Components;

    /// <summary>
    /// RID Change manager is responsible for handling detection of a Sweep/Manual Receiver Change
    /// and communicating that information throughout the various client tiers of the application.
    /// </summary>
    public class RIDChangeManager : IRIDChangeManager, System.IDisposable
    {
        private IFittingModel FittingModel { get; set; }

        private IReadOnlyPair<IDeviceModel> DeviceModels { get; set; }

        private bool _isDisposed = false;

        /// <summary>
        /// Starts false, so receiver changes read before EnableRIDChangeProcessing are recorded by
        /// the side managers but not acted on.
        /// </summary>
        private bool _isRIDChangeProcessingEnabled = false;

        public RIDChangeManager(IFittingModel fittingModel, IReadOnlyPair<IDeviceModel> deviceModels)
        {
            this.FittingModel = fittingModel;
            this.DeviceModels = deviceModels;

            // The device models hold a reference to this handler until Dispose removes it.
            this.FittingModel.SupportedSide.DoForApplicableSides(side =>
            {
                this.DeviceModels[side].ReceiverPresentChanged += this.OnReceiverPresentChanged;
            });
        }

        public void Dispose()
        {
            // Makes repeated Dispose calls harmless.
            if (_isDisposed)
            {
                return;
            }

            DisableRIDChangeProcessing();
            this.FittingModel.SupportedSide.DoForApplicableDORMEREX2Sides(side =>
            {
                this.DeviceModels[side].ReceiverPresentChanged -= this.OnReceiverPresentChanged;
            });

            _isDisposed = true;
        }

        private void OnReceiverPresentChanged(object sender, bool e)
        {
            var deviceModel = sender as DeviceModel;
            // Runs the receiver read on the thread pool so the thread that raised the event is not
            // blocked; the side comes from the sender.
            Task.Run(async () => await this.CheckForRIDReceiverChange(deviceModel.Side).ConfigureAwait(false));
        }

        private bool AnySideHasUnprocessedRIDReceiverChanges
        {
            get
            {
                return this.FittingModel.SupportedFittingInstruments.Any(fi => fi.ReceiverChangeSideManager.HasUnprocessedRIDReceiverChanges);
            }
        }

        public void EnableRIDChangeProcessing(bool navigateToAcousticOptionsIfChangesPending = false)
        {
            // When changes are pending, this navigates instead of setting the flag, so processing
            // stays in its current state.
            if (navigateToAcousticOptionsIfChangesPending && this.AnySideHasUnprocessedRIDReceiverChanges)
            {
                this.NavigateToAcousticOptions();
            }
            else
            {
                _isRIDChangeProcessingEnabled = true;
            }
        }

        public void DisableRIDChangeProcessing()
        {
            _isRIDChangeProcessingEnabled = false;
        }

        private async Task CheckForRIDReceiverChange(Side side)
        {
            if (!ProFitController.Instance.IsInFittingSession)
            {
                return;
            }

            // Reads this side first; even when that read reports nothing new, processing continues
            // if any side still has unprocessed changes.
            if (await this.FittingModel.SupportedFittingInstruments[side].ReceiverChangeSideManager.ReadAndUpdateRIDReceiver().ConfigureAwait(false) || this.AnySideHasUnprocessedRIDReceiverChanges)
            {
                // Invoke waits for the UI thread; the session is checked again because it may have
                // ended during the await.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!ProFitController.Instance.IsInFittingSession)
                    {
                        return;
                    }

                    if (_isRIDChangeProcessingEnabled)
                    {
                        // Inside these views the change is applied to this side directly; anywhere
                        // else the app navigates to acoustic options.
                        if (ProFitController.Instance.IsInAcousticOptions || ProFitController.Instance.IsInSwapFit)
                        {
                            this.FittingModel.SupportedFittingInstruments[side].ReceiverChangeSideManager.ResistiveIDReceiverInfoChanged();
                        }
                        else if (this.AnySideHasUnprocessedRIDReceiverChanges)
                        {
                            this.NavigateToAcousticOptions();
                        }
                    }
                });
            }
        }

        private void NavigateToAcousticOptions()
        {
            // BeginInvoke only queues the navigation, so when this is called from the Invoke
            // callback it runs after that callback returns.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new System.Action(() =>
                {
                    // If the navigation is cancelled, the session is ended without further
                    // prompts.
                    if (NavigationResult.Cancelled == ProFitController.Instance.NavigateToFitting(FittingViewType.AcousticOptions))
                    {
                        ProFitController.Instance.ForceExitSessionWithoutPrompts();
                    }
                }));
        }
    }
}
