using ProFitStringEnums;

using System.Linq;
using System.Threading.Tasks;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Resources;
using Zenrovio.Shared.Framework.MVVM;


namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to activate for transferring firmware updates between hearing aids.
    /// </summary>
    internal class LaunchUpdateTierCommand : LaunchFittingCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchUpdateTierCommand"/> class.
        /// </summary>
        public LaunchUpdateTierCommand() :
                base(UIActionCategory.GeneralNavigationCommands, true, false)
        {
        }

        /// <summary>
        /// Gets the name of the tool to launch, to be displayed as a caption for a button.
        /// </summary>
        public override string Caption
        {
            get { return UITranslator.GetString(ProFitStringKeys.Nav_FirmwareTierUpdateCaption); }
        }

        protected override bool GetIsAvailableOutsideLiveFitting(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids)
        {
            // Needs one aid with a tier update and one able to quick connect, not necessarily the
            // same aid.
            return base.GetIsAvailableOutsideLiveFitting(programmer, selectedAids) &&
                   selectedAids.Any(aid => aid.FirmwareInformation.IsTierUpdateAvailable) &&
                   selectedAids.Any(aid => aid.CanQuickConnect);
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
            // No remote-programmer exclusion here, unlike the firmware update command; only the
            // low-battery wireless rule is added.
            return base.CanExecuteOutsideLiveFitting(programmer, selectedAids, parameter) &&
                    !IsAnySelectedAidWirelessWithLowBattery(selectedAids);
        }

        /// <summary>
        /// Updates the system to attempt a connection with the selected hearing aids, and launch a session prog transfer.
        /// </summary>
        /// <param name="programmer">The currently selected programmer information.</param>
        /// <param name="selectedAids">A pair containing the currently detected hearing aids, which were selected by the user  
        /// using the Split Toast control.</param>
        /// <param name="parameter">An optional parameter</param>
        protected override Task<bool> ExecuteOutsideLiveFittingAsync(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            // Log navigation and start fitting methods
            selectedAids.LogStartFitting(FittingType.FWT, programmer);

            // Start new firmware update.
            StartNewFitting(FittingType.FWT, selectedAids.Convert(x => x.ToStartFittingAid()));

            return Task.FromResult(true);
        }
    }
}
