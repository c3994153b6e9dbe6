using Zenrovio.Shared.Controls.WPF;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;

using ProFitStringEnums;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Controls.CustomMessageCore;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Resources;

using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Globalization;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to activate for transferring firmware updates between hearing aids.
    /// </summary>
    internal class LaunchUpdateFirmwareCommand : LaunchFittingCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchUpdateFirmwareCommand"/> class.
        /// </summary>
        public LaunchUpdateFirmwareCommand() :
                base(UIActionCategory.GeneralNavigationCommands, true, true)
        {
        }

        /// <summary>
        /// Gets the name of the tool to launch, to be displayed as a caption for a button.
        /// </summary>
        public override string Caption
        {
            get { return UITranslator.GetString(ProFitStringKeys.Nav_FirmwareUpdateCaption); }
        }

        /// <summary>
        /// Gets the tool tip description.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                // Remote fitting programmers cannot run a firmware update, so the tooltip explains
                // this instead of showing the normal text.
                if (AppController.Instance.CommunicationsController.ProgrammerManager.CurrentProgrammer.IsAnyRemoteFittingProgrammer)
                {
                    return UITranslator.GetString(ProFitStringKeys.Tooltip_NavigationRemoteFittingNotAvailable);
                }

                return base.ToolTip;
            }
        }

        protected override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            // The tooltip depends on the current programmer, so it is raised again on every
            // selection change to keep the binding current.
            OnPropertyChanged(nameof(ToolTip));
        }

        /// <summary>
        /// Check whether any of the selected aids would show up with low battery after updating their firmware.
        /// </summary>
        /// <returns>true if unable to determine the battery levels or if the battery levels indicate that none of the selected aids would have low battery. False if any selected aids would have low battery.</returns>
        private async Task<bool> CheckBatteryLevels(IReadOnlyPair<Task<(int level, bool lowBattery, Style style)>> batteryLevelTasks)
        {
            // A pair with no battery tasks is let through unchecked. Battery tasks only exist for rechargeable
            // wireless aids, and only the shown aid can be read.
            if(batteryLevelTasks.SupportedSide == FittingSide.None)
            {
                // We only support wireless right now and we can only check the battery of the shown aid.
                return true;
            }

            IBasicLog log = BasicLogManager.GetLogger(GetType());
            log.Info("Starting firmware update battery check");

            try
            {
                // We want to start all the battery level checks asynchronously.
                await Task.WhenAll(batteryLevelTasks);
                var lowBatteryAids = 0;
                // The counter is captured by the lambda; it assumes the callback runs
                // synchronously on this thread before the count is read.
                batteryLevelTasks.SupportedSide.DoForApplicableDORMEREX2Sides((side) =>
                {
                    var batteryLevel = batteryLevelTasks[side].Result.level;
                    log.Info(FormattableString.Invariant($"Battery level: {side}: {batteryLevel}%"));
                    TrackData.TrackBatteryLevelAtDfuFittingStart(side, batteryLevel);
                    if (batteryLevelTasks[side].Result.lowBattery)
                    {
                        lowBatteryAids++;
                        TrackData.TrackDfuBlockedDueToBatteryLevel(side, batteryLevelTasks[side].Result.style, batteryLevel);
                    }
                });
                // Any low aid blocks the update. The count only chooses the message, with one
                // wording for a single aid and another for two.
                if (lowBatteryAids > 0)
                {
                    // CanExecute is re-evaluated before the dialog so the button reflects the
                    // battery state just read.
                    FireCanExecuteChanged();
                    SimpleCustomWpfMessageBox.Show(
                        UITranslator.GetString(
                            lowBatteryAids == 1 ?
                            ProFitStringKeys.Toast_ActionSectionLowBatteryFWUpdate :
                            ProFitStringKeys.Toast_ActionSectionLowBatteryFWUpdate_Multiple),
                        UITranslator.GetString(ProFitStringKeys.DfuDialog_BatteryLowHeader), MessageBoxButtons.OK, CustomMessageBoxIcon.Battery_20);
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                // A failed read must not stop the update, so errors are logged and the check
                // counts as passed.
                log.Error("An error occurred when checking the battery life", ex);
                // Just dont block the DFU
                return true;
            }
        }

        private static readonly DateTime VeteransAffairsReleaseDate = new DateTime(2026, 11, 1);

        private bool ShouldCancelDueToVAReleaseSchedule(IReadOnlyPair<int?> selectedAidCatalogs)
        {
            // The app's own catalog id is compared with each aid's catalog; the date gate only
            // applies when they differ.
            int catalog = Framework.Utils.NGDataUtils.GetCatalogId();

            // Null catalog ids are skipped, so an empty or unknown side never triggers the prompt.
            if (selectedAidCatalogs.Any(c => c != null && c.Value == 102) &&
                (catalog != 102))
            {
                // Only the date part is compared, so from the release date onward the prompt never
                // appears.
                if (DateTime.Now.Date < VeteransAffairsReleaseDate)
                {
                    string cancelButtonTitle = UITranslator.GetString(ProFitStringKeys.CheckFirmwareView_noThanksButton);
                    string continueButtonTitle = UITranslator.GetString(ProFitStringKeys.CheckFirmwareView_updateButton);

                    // Veterans Affairs specific access, which should not be generally available now, but will become available on November 1st
                    // This specific device update, while allowed in a general sense, is actually not yet supported by Veteran Affairs for use in VA
                    // covered devices until that date.
                    return SimpleCustomWpfMessageBox.ShowWithCustomButtons(String.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.LiveFitting_GeneralMsg_VADate_Body), VeteransAffairsReleaseDate.ToShortDateString()),
                                                                            UITranslator.GetString(ProFitStringKeys.LiveFitting_GeneralMsg_VADate_Title), continueButtonTitle, false, cancelButtonTitle, true) == cancelButtonTitle;
                }
            }

            return false;
        }

        protected override bool GetIsAvailableOutsideLiveFitting(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids)
        {
            // Unlike the fitting commands, one aid with an update and one able to quick connect is
            // enough; they need not be the same aid.
            return base.GetIsAvailableOutsideLiveFitting(programmer, selectedAids) &&
                   selectedAids.Any(aid => aid.FirmwareInformation.IsFirmwareUpdateAvailable) &&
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
            // Remote fitting programmers are excluded here as well as in the tooltip, so the
            // button cannot run over a remote connection.
            return base.CanExecuteOutsideLiveFitting(programmer, selectedAids, parameter) &&
                    !IsAnySelectedAidWirelessWithLowBattery(selectedAids) && 
                        (!AppController.Instance.CommunicationsController.ProgrammerManager.GetActiveProgrammer(programmer).IsAnyRemoteFittingProgrammer);
        }

        /// <summary>
        /// Updates the system to attempt a connection with the selected hearing aids, and launch a session prog transfer.
        /// </summary>
        /// <param name="programmer">The currently selected programmer information.</param>
        /// <param name="selectedAids">A pair containing the currently detected hearing aids, which were selected by the user  
        /// using the Split Toast control.</param>
        /// <param name="parameter">An optional parameter</param>
        protected override async Task<bool> ExecuteOutsideLiveFittingAsync(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            // The catalog prompt runs before the battery read so a cancelled update never triggers
            // a wireless battery refresh.
            if (ShouldCancelDueToVAReleaseSchedule(selectedAids.Convert(d => d?.MarketedHearingAidConfiguration.CatalogId)))
                return false;

            if (!await CheckBatteryLevels(GetBatteryLevelTasks(selectedAids)))
                return false;

            // If session exists, end it first
            if (AppController.Instance.IsInFittingSession)
            {
                // The exit context covers the exit attempt and the programmer reset. If the user
                // refuses to leave the session, nothing changes and the update is dropped.
                using (AppController.Instance.InitializeSessionExitContext())
                {
                    if (!AppController.Instance.AttemptExitSession())
                    {
                        return false;
                    }

                    // The programmer is set again after leaving the session, so the update runs on
                    // the one the user selected.
                    AppController.Instance.CommunicationsController.ProgrammerManager.SetCurrentProgrammer(programmer);
                }
            }

            // Log navigation and start fitting methods
            selectedAids.LogStartFitting(FittingType.FW, programmer);

            // Start new firmware update.
            StartNewFitting(FittingType.FW, selectedAids.Convert(x => x.ToStartFittingAid()));

            return true;
        }

        /// <summary>The critical update a normal fitting's launch offers: this command's checks, then the update.</summary>
        internal Task<bool> ExecuteCriticalUpdateAsync(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids)
        {
            return CanExecuteOutsideLiveFitting(programmer, selectedAids, null)
                ? ExecuteOutsideLiveFittingAsync(programmer, selectedAids, null)
                : Task.FromResult(false);
        }

        private IReadOnlyPair<Task<(int level, bool lowBattery, Style style)>> GetBatteryLevelTasks(IReadOnlyPair<IDetectedAid> selectedAids)
        {
            var rechargeableWirelessBatteryLevelTasks = new Pair<Task<(int, bool, Style)>>();
            selectedAids.ForEach((aid) =>
            {
                // Only rechargeable wireless aids get a task; other sides stay empty in the pair
                // and are not checked.
                if (aid.AidDiscoveryData is IWirelessAidDiscoveryData wirelessDiscoveryData && aid.IsRechargeable)
                {
                    rechargeableWirelessBatteryLevelTasks[aid.Side] = Task.Run(async () =>
                    {
                        await wirelessDiscoveryData.RefreshBatteryLevelAsync().ConfigureAwait(false);
                        // The values are read after the refresh completes, so they reflect the
                        // updated battery state.
                        return (aid.BatteryState.BatteryLevel, aid.BatteryState.BatteryState == BatteryState.Low, aid.MarketedHearingAidConfiguration.Style);
                    });
                }
            });
            return rechargeableWirelessBatteryLevelTasks;
        }

        protected override bool GetIsAvailableInsideLiveFitting(IReadOnlyPair<IFittingInstrument> supportedInstruments)
        {
            return base.GetIsAvailableInsideLiveFitting(supportedInstruments) &&
                   supportedInstruments.Any(i => CommunicationsManager.GetDeviceModel(i.Side)?.FirmwareUpgradeInfo != null);
        }

        protected override async Task<bool> ExecuteInsideLiveFittingAsync(IReadOnlyPair<IFittingInstrument> supportedInstruments, object parameter)
        {
            if (ShouldCancelDueToVAReleaseSchedule(supportedInstruments.Convert(fi => fi?.MarketedHearingAidController?.MarketedHearingAidConfigurationKey.CatalogId)))
                return false;

            // The live-fitting path applies the same catalog prompt and battery rule as the
            // detected-aid path.
            if (!await CheckBatteryLevels(GetBatteryLevelTasks(supportedInstruments)))
                return false;

            TrackData.ToastActionTaken(FittingType.FW.ToActionString());

            // A continuation fitting keeps the current instruments connected and shows the
            // updating overlay, instead of starting a new fitting.
            StartContinuationFitting(supportedInstruments, FittingType.FW, 
                UITranslator.GetString(ProFitStringKeys.Overlay_Updating));
            return true;
        }

        private IReadOnlyPair<Task<(int level, bool lowBattery, Style style)>> GetBatteryLevelTasks(IReadOnlyPair<IFittingInstrument> supportedInstruments)
        {
            var rechargeableWirelessBatteryLevelTasks = new Pair<Task<(int, bool, Style)>>();
            supportedInstruments.SupportedSide.DoForApplicableDORMEREX2Sides((side) =>
            {
                // Only rechargeable aids on a BLE connection are read; other connection types get
                // no task and pass the battery check.
                if (CommunicationsManager.GetFittingAidDiscoveryData(side).MarketedHearingAidConfiguration.IsRechargeable)
                {
                    PRINOZO.FCP.Programmers.IDeviceConnection deviceConnection = CommunicationsManager.GetDeviceModel(side).DeviceConnectionManager.DeviceConnection.InnerConnection;
                    if (deviceConnection is PRINOZO.FCP.Programmers.Connection.IBleDeviceConnection bleConnection)
                    {
                        rechargeableWirelessBatteryLevelTasks[side] = Task.Run(async () =>
                        {
                            var batteryLevel = await bleConnection.TryReadBatteryPercentAsync().ConfigureAwait(false);
                            // The low flag comes from the same percent-to-state mapping the UI
                            // uses, so the check agrees with the battery icon.
                            return (batteryLevel, BatteryStateViewModel.GetBatteryState(batteryLevel) == BatteryState.Low,
                                CommunicationsManager.GetFittingAidDiscoveryData(side).MarketedHearingAidConfiguration.Style);
                        });
                    }
                }
            });
            return rechargeableWirelessBatteryLevelTasks;
        }
    }
}
