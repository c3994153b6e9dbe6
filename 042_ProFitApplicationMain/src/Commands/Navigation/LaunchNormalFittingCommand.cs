using System.Linq;
using System.Threading.Tasks;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.GlobalViews.Utils;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Utils;
using ProFit.Resources;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to activate in normal fitting screen.
    /// </summary>
    internal class LaunchNormalFittingCommand : LaunchFittingCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchNormalFittingCommand" /> class.
        /// </summary>
        public LaunchNormalFittingCommand() : 
                base(UIActionCategory.GeneralNavigationCommands, true, false)
        {
        }

        /// <summary>
        /// Gets the name of the tool to launch, to be displayed on a button.
        /// </summary>
        public override string Caption
        {
            get { return UITranslator.GetString(ProFitStringKeys.Nav_NormalFittingIconToolTip); }
        }

        /// <summary>
        /// Checks whether the command's conditions are satisfied when the user is not connected to hearing aids and is not 
        /// in a live fitting session.
        /// </summary>
        /// <param name="programmer">The currently selected programmer information.</param>
        /// <param name="selectedAids">A pair containing the currently detected hearing aids, which were selected by the user  
        /// using the Split Toast control.</param>
        /// <param name="parameter">An optional parameter.</param>
        /// <returns>True if the selected devices are compatible with a normal fitting, false otherwise.</returns>
        protected override bool CanExecuteOutsideLiveFitting(IProgrammerInformation programmer,
                                                             IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            // All three must hold: the base checks, the single-aid rule, and every selected aid
            // able to quick connect. One aid that cannot quick connect disables the command even
            // if the other can.
            return base.CanExecuteOutsideLiveFitting(programmer, selectedAids, parameter) &&
                    IsSingleSelectedAidAllowedInFitting(selectedAids) &&
                    selectedAids.All(aid => aid.CanQuickConnect);
        }

        /// <summary>
        /// Updates the system to attempt a connection with the selected hearing aids, and launch a normal fitting session.
        /// </summary>
        /// <param name="programmer">The currently selected programmer information.</param>
        /// <param name="selectedAids">A pair containing the currently detected hearing aids, which were selected by the user  
        /// using the Split Toast control.</param>
        /// <param name="parameter">An optional parameter.</param>
        protected override Task<bool> ExecuteOutsideLiveFittingAsync(IProgrammerInformation programmer, 
                                                                     IReadOnlyPair<IDetectedAid> selectedAids,
                                                                     object parameter)
        {
            // The checks run cheapest first and each returns false before anything is started, so
            // a failed check leaves no connection, pairing or fitting behind.
            if (!CheckBinauralCompatibility(selectedAids))
            {
                return Task.FromResult(false);
            }

            // A true result here means bad addresses were found, so the test is not negated,
            // unlike the compatibility check above.
            if (CheckForBadNodeAddresses(selectedAids))
            {
                return Task.FromResult(false);
            }

            // Attempt an initial pairing, if required, before connecting to the aids
            if (!CheckCanPerformInitialPairingIfNecessary(programmer, selectedAids))
            {
                return Task.FromResult(false);
            }

            // An aid whose firmware has a critical update (one the user should take) is offered it first: the
            // firmware update then starts instead of the fitting, through the update command and its checks.
            if (selectedAids.Any(aid => aid.AidDiscoveryData?.FirmwareUpgradeInfo?.Urgency == UpdateUrgency.Critical) && PromptForCriticalFirmwareUpdate())
            {
                return ((LaunchUpdateFirmwareCommand)CommunicationsViewModel.LaunchUpdateFirmwareCommand).ExecuteCriticalUpdateAsync(programmer, selectedAids);
            }

            // The fitting type is returned rather than fixed at Normal, so the returned value, not
            // the requested one, is what gets logged and started.
            var fittingType = InitializeStartFittingAidsAndCheckForPatientNameConflict(FittingType.Normal, programmer, selectedAids, out var startFittingAids);

            // Tracking runs after every check has passed, so low-battery data is only recorded for
            // fittings that actually start.
            TrackSelectedRechargablesHaveLowBattery(selectedAids);

            // Log navigation and start fitting methods
            selectedAids.LogStartFitting(fittingType, programmer);

            // Start new normal fitting
            StartNewFitting(fittingType, startFittingAids, null);

            // Everything above runs synchronously; the result is wrapped only to match the async
            // signature.
            return Task.FromResult(true);
        }

        /// <summary>The critical firmware update dialog: true when the user chooses the update.</summary>
        private static bool PromptForCriticalFirmwareUpdate()
        {
            var viewModel = new WPFMessageBoxViewModel
            {
                MessageText = UITranslator.GetString(ProFitStringKeys.ConnectionChangedFirmwareMessage),
                Result = System.Windows.MessageBoxResult.No,
                ButtonList =
                [
                    new WPFMessageBoxButton { ButtonText = UITranslator.GetString(ProFitStringKeys.Nav_FirmwareUpdateCaption), ButtonReturnValue = System.Windows.MessageBoxResult.Yes, IsDefault = true },
                    new WPFMessageBoxButton { ButtonText = UITranslator.GetString(ProFitStringKeys.ContinueButton), ButtonReturnValue = System.Windows.MessageBoxResult.No }
                ]
            };
            var dialog = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringKeys.ConnectionChangedFirmwareHeader),
                SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                Content = new GlobalViews.Dialogs.CriticalFFUDialog(),
                DataContext = viewModel
            };
            viewModel.CloseCommandExecuted += (s, e) => dialog.PerformClose();
            dialog.ShowDialog();
            return System.Windows.MessageBoxResult.Yes.Equals(viewModel.Result);
        }
    }
}
