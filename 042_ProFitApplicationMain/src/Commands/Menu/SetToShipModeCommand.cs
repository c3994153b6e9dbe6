/*
 * Puts the selected wireless rechargeable hearing aids into ship mode from the welcome view.
 * Execute finds the detected-devices view model that holds every selected aid and confirms with
 * the user. It then pauses discovery and starts a TaskPutDevicesInShipMode on the communications
 * task runner in the background while a wait dialog is shown. Afterwards it removes the aids that
 * succeeded from the detected list, restores the cursor and restarts discovery, and if a side
 * failed it shows a warning naming that side.
 */
using PRINOZO.FCP.Programmers;
using Shared.Framework.MVVM;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    internal class SetToShipModeCommand : HearingAidsCommandBase
    {
        public SetToShipModeCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory, true, false)
        {
        }

        public override string Caption
        {
            get { return $"{Framework.Components.UITranslator.GetString(ProFitStringKeys.ProFit_SetToShipMode)}..."; }
        }

        /// <summary>
        /// Reported available even outside the supported context, and enablement is decided by
        /// CanExecuteOutsideLiveFitting.
        /// </summary>
        public override bool IsAvailableOutsideSupportedContext => true;

        protected override bool CanExecuteOutsideLiveFitting(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            // One qualifying aid is enough: a pair of a wired left aid and a wireless rechargeable
            // right aid passes this check.
            return AppController.Instance.ActiveView is WelcomeView && selectedAids.Any(aid => !aid.IsWiredConnection && aid.IsRechargeable);
        }

        protected override Task<bool> ExecuteOutsideLiveFittingAsync(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            // The first view model whose DevicesDetected contains all selected aids is taken, and
            // if none does the result is null.
            DetectedDevicesViewModelBase detectedDevicesViewModel = CommunicationsViewModel.AllDetectedDevicesViewModels.FirstOrDefault(
                ddvm => selectedAids.All(aid => ddvm.DevicesDetected.Contains(aid)));

            // The later steps use the wireless view model's discovery and removal methods, so any
            // other result, null included, returns false before the user is asked.
            if (!(detectedDevicesViewModel is WirelessDetectedDevicesViewModel wirelessDetectedDevicesViewModel))
            {
                return Task.FromResult(false);
            }

            // Choosing No returns false without touching the devices or discovery.
            if (CustomMessageBoxResult.No == SimpleCustomWpfMessageBox.Show(
                Framework.Components.UITranslator.GetString(ProFitStringKeys.ProFit_SetToShipMode_Description),
                Framework.Components.UITranslator.GetString(ProFitStringKeys.ProFit_SetToShipMode),
                MessageBoxButtons.YesNo,
                CustomMessageBoxIcon.None))
            {
                return Task.FromResult(false);
            }

            // Holds the failure message, and it stays null when every selected aid succeeded. The
            // finally block shows a warning only when it is set.
            string s1 = null;

            try
            {
                ApplicationCursorManager.SetCursor(CursorType.Wait);

                // Discovery is stopped before the devices are addressed and restarted in the
                // finally block, so it resumes even if a later step throws.
                wirelessDetectedDevicesViewModel.StopDiscovery();

                List<IDetectedAid> devicesToRemove = new List<IDetectedAid>();

                ICommunicationsManager commMgr = AppController.Instance.CommunicationsController.CommServices.CommunicationsManager;

                IProgrammerModel programmerModel = commMgr.ProgrammerModel;

                // A side with no selected aid gets a null device in the pair handed to the task.
                IPair<IProgrammableDevice> hearingAidPair = new Pair<IProgrammableDevice>
                {
                    Left = selectedAids.Left?.AidDiscoveryData.ProgrammableDevice,
                    Right = selectedAids.Right?.AidDiscoveryData.ProgrammableDevice
                };

                TaskPutDevicesInShipMode putDevicesInShipModeTask = new TaskPutDevicesInShipMode(hearingAidPair, programmerModel, 3, 15);

                // Set by the background task and read after ShowWaitDialog returns. An exception
                // from ExecuteTaskAsync also sets it to true, so no aid counts as succeeded.
                bool shipModeTaskFailed = false;
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // A run that is not started or ends disconnected returns false instead of throwing.
                        shipModeTaskFailed = !await commMgr.TaskRunner.ExecuteTaskAsync(putDevicesInShipModeTask).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        shipModeTaskFailed = true;
                    }
                    finally
                    {
                        // The wait dialog is hidden through the dispatcher on the UI thread,
                        // inside finally, so it closes whether the task succeeded, failed or
                        // threw.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            AppController.Instance.GeneralDialogService.HideWaitDialog(WaitDialogType.ProgrammerTest);
                        });
                    }
                });

                // The background task is started before the wait dialog is shown, and the success
                // checks below run only after this call returns.
                AppController.Instance.GeneralDialogService.ShowWaitDialog(WaitDialogType.ProgrammerTest);

                foreach (IDetectedAid aid in selectedAids)
                {
                    // Aids not listed as failed count as succeeded, unless the task itself failed,
                    // and are removed from the detected list.
                    if (!shipModeTaskFailed && !putDevicesInShipModeTask.FailedDevices.Contains(aid.AidDiscoveryData.ProgrammableDevice))
                    {
                        devicesToRemove.Add(aid);
                    }
                }

                foreach (IDetectedAid aid in devicesToRemove)
                {
                    wirelessDetectedDevicesViewModel.RemoveSupportedDevice(aid);
                }

                // Example: with both sides selected and neither removed, the both-failed text is
                // chosen. With both selected and only the right removed, the left-failed text is
                // chosen. Left is checked before right, so a single failed side is named on its
                // own.
                if (selectedAids.Left != null && selectedAids.Right != null && devicesToRemove.Count == 0)
                {
                    s1 = Framework.Components.UITranslator.GetString(ProFitStringKeys.ProFit_SetToShipMode_BothFailed);
                }
                else
                {
                    if (selectedAids.Left != null && !devicesToRemove.Contains(selectedAids.Left))
                    {
                        s1 = Framework.Components.UITranslator.GetString(ProFitStringKeys.ProFit_SetToShipMode_LeftFailed);
                    }
                    else if (selectedAids.Right != null && !devicesToRemove.Contains(selectedAids.Right))
                    {
                        s1 = Framework.Components.UITranslator.GetString(ProFitStringKeys.ProFit_SetToShipMode_RightFailed);
                    }
                }
            }
            finally
            {
                // Cleanup runs even if an earlier step threw: the cursor is restored, discovery
                // restarts and any collected failure text is shown.
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);

                wirelessDetectedDevicesViewModel.StartDiscovery();

                if (s1 != null)
                {
                    _ = SimpleCustomWpfMessageBox.Show(s1,
                        Framework.Components.UITranslator.GetString(ProFitStringKeys.ProFit_SetToShipMode_Failed), MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
                }
            }

            // True is returned once the user has confirmed, whether or not any aid was actually
            // set to ship mode.
            return Task.FromResult(true);
        }
    }
}
