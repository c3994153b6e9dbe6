using System.Linq;
using System.Threading.Tasks;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.GlobalViews.Utils;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.Resources;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to activate for transferring settings between hearing aids.
    /// </summary>
    internal class LaunchSessionConnectCommand : LaunchFittingCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchSessionConnectCommand"/> class.
        /// </summary>
        public LaunchSessionConnectCommand() :
                base(UIActionCategory.GeneralNavigationCommands, true, false)
        {
        }

        /// <summary>
        /// Gets the name of the tool to launch, to be displayed as a caption for a button.
        /// </summary>
        public override string Caption
        {
            get { return UITranslator.GetString(ProFitStringKeys.Nav_SessionProgCaption); }
        }

        /// <summary>
        /// Gets the tool tip description.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                return UITranslator.GetString(ProFitStringKeys.Nav_SessionProgToolTip);
            }
        }

        /// <summary>
        /// Checks whether the command's conditions are satisfied when the user is not connected to hearing aids and is not 
        /// in a live fitting session.
        /// </summary>
        /// <param name="programmer">The currently selected programmer information.</param>
        /// <param name="selectedAids">A pair containing the currently detected hearing aids, which were selected by the user  
        /// using the Split Toast control.</param>
        /// <param name="parameter">An optional parameter</param>
        protected override bool CanExecuteOutsideLiveFitting(IProgrammerInformation programmer,
                                                             IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            // Same gate as the normal fitting: every selected aid must be able to quick connect,
            // not just one. The parameter must be the saved session to apply (the apply-settings
            // dialog gives it; the welcome screen gives none).
            return parameter is IOfficeSystemFittingSession &&
                    base.CanExecuteOutsideLiveFitting(programmer, selectedAids, parameter) &&
                    IsSingleSelectedAidAllowedInFitting(selectedAids) &&
                    selectedAids.All(aid => aid.CanQuickConnect);
        }

        /// <summary>
        /// Updates the system to attempt a connection with the selected hearing aids, and launch a session prog transfer.
        /// </summary>
        /// <param name="programmer">The currently selected programmer information.</param>
        /// <param name="selectedAids">A pair containing the currently detected hearing aids, which were selected by the user  
        /// using the Split Toast control.</param>
        /// <param name="parameter">An optional parameter</param>
        protected override Task<bool> ExecuteOutsideLiveFittingAsync(IProgrammerInformation programmer,
                                                                     IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            // The parameter is the saved session, as CanExecuteOutsideLiveFitting requires.
            var session = parameter as IOfficeSystemFittingSession;

            // Binaural and address checks come before the session comparison so that incompatible
            // hardware is rejected without reading the saved fittings.
            if (!CheckBinauralCompatibility(selectedAids))
            {
                return Task.FromResult(false);
            }

            if (CheckForBadNodeAddresses(selectedAids))
            {
                return Task.FromResult(false);
            }

            // check the SessionCompatability of the all session support codes
            var sessionCompatibility = SessionCompatibilityHelper.GetSessionCompatibility(session.Fittings, selectedAids);

            // if anything is not compatible abort
            if (sessionCompatibility.IsIncompatible())
            {
                // The dialog receives whether both sides were selected and whether only the style
                // differs, so it can word the error for a side match with a style mismatch.
                AppController.Instance.GeneralDialogService.DisplayIncompatibleSessionError(selectedAids.SupportedSide == FittingSide.Binaural, sessionCompatibility == SessionCompatibility.SideCompatible_StyleIncompatible);

                return Task.FromResult(false);
            }

            // Attempt an initial pairing, if required, before connecting to the aids
            if (!CheckCanPerformInitialPairingIfNecessary(programmer, selectedAids))
            {
                return Task.FromResult(false);
            }

            // The requested type is CA, but the helper may return another type; the saved session
            // is only passed on when the result is still CA.
            var fittingType = InitializeStartFittingAidsAndCheckForPatientNameConflict(FittingType.CA, programmer, selectedAids, out var startFittingAids);

            TrackSelectedRechargablesHaveLowBattery(selectedAids);

            // Log navigation and start fitting methods
            selectedAids.LogStartFitting(fittingType, programmer);
            
            // Start new Session Prog fitting
            StartNewFitting(fittingType, startFittingAids, fittingType == FittingType.CA ? session : null);

            return Task.FromResult(true);
        }

    }
}
