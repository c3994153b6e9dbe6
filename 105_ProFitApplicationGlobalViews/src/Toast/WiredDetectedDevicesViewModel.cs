using System;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.GlobalViews.Toast
{
    using System.Linq;

    public class WiredDetectedDevicesViewModel : DetectedDevicesViewModelBase
    {
        private IWiredCommunicationsManager WiredCommunicationsManager => CommunicationsManager as IWiredCommunicationsManager;

        public WiredDetectedDevicesViewModel(CommunicationsViewModel commViewModel, IActiveProgrammer activeProgrammer, IBeginInvoke beginInvoke)
            : base(commViewModel, activeProgrammer, beginInvoke)
        {
            WiredCommunicationsManager.WiredAidDiscoveryDataChanged += WiredServices_WiredAidDiscoveryDataChanged;
        }

        protected override void Dispose(bool disposing)
        {
            WiredCommunicationsManager.WiredAidDiscoveryDataChanged -= WiredServices_WiredAidDiscoveryDataChanged;
            base.Dispose(disposing);
        }

        public override void StartDiscovery()
        {
            if (!CanStartDiscovery)
            {
                LogDebugInfo("Skipping discovery because it's not currently allowed");
                return;
            }

            // even though this is a wireless call it will get us into the discovery process via the animation
            WiredCommunicationsManager.StartWiredDiscovery();
        }

        private void WiredServices_WiredAidDiscoveryDataChanged(object sender, (FittingSide Item1, IWiredAidDiscoveryData Item2) e)
        {
            // Discovery data can arrive off the UI thread; the handler re-posts itself so the
            // collections are only changed on the UI thread.
            if (_beginInvoke.InvokeRequired)
            {
                _beginInvoke.BeginInvoke(() => WiredServices_WiredAidDiscoveryDataChanged(sender, e));
                return;
            }
            AddOrUpdateWiredData(e.Item1.ToPrinozo(), e.Item2);
        }

        private void AddOrUpdateWiredData(Side side, IWiredAidDiscoveryData data)
        {
            // Check for update.
            var aidToUpdate =
                DevicesDetected.FirstOrDefault(aid => aid.ConnectionSide == side) ??
                LegacyDevicesDetected.FirstOrDefault(aid => aid.ConnectionSide == side);
            if (aidToUpdate != null)
            {
                // A null payload or a changed discovery status drops the old entry, which is then
                // re-added below as a fresh aid.
                if (data == null || aidToUpdate.DiscoveryStatus != data.DiscoveryStatus)
                {
                    // Sensing armed states have changed, so deselect current item.
                    aidToUpdate.SetIsSelected(false);  // This is needed because right device sometimes re-selects after the first update... not going to go too deep.
                    // Only non legacy aids had handlers attached, so handlers are detached only
                    // when the aid came from the main list.
                    if (DevicesDetected.Remove(aidToUpdate))
                    {
                        aidToUpdate.CanSelectChanged -= DeviceDetected_CanSelectChanged;
                        aidToUpdate.SideChanged -= DeviceDetected_SideChanged;
                        aidToUpdate.IsSelectedChanged -= DeviceDetected_IsSelectedChanged;
                    }
                    else
                    {
                        LegacyDevicesDetected.Remove(aidToUpdate);
                    }
                }
            }

            if (data == null)
            {
                // This is a removal request, and we've correctly reset our view, so return at this time.
                return;
            }

            // Same status means the existing view model is refreshed in place instead of being
            // replaced.
            if (aidToUpdate?.DiscoveryStatus == data.DiscoveryStatus)
            {
                data.LogDiscovery(DiscoveredAidInfoLogger.AidDiscoveryType.Update);
                if (aidToUpdate is WiredDetectedAidViewModel aid)
                {
                    aid.UpdateDiscoveredAid(data);
                    if (aid.IsSelected)
                    {
                        OnExistingSelectedAidDiscoveryDataUpdated();
                    }
                }
            }
            else
            {
                data.LogDiscovery(data.DiscoveryStatus != AidDiscoveryStatus.Uninitialized ? DiscoveredAidInfoLogger.AidDiscoveryType.DiscoveredAid : DiscoveredAidInfoLogger.AidDiscoveryType.Unknown);
                // We have a legacy product.
                if (data.IsLegacyInspireProduct)
                {
                    LegacyDevicesDetected.Add(new WiredDetectedAidViewModel(data, ShowPatientName));
                }
                else
                {
                    AddWiredDeviceDetected(data);
                }
            }
        }

        private void AddWiredDeviceDetected(IWiredAidDiscoveryData data)
        {
            // We might need to shuffle our deck of wireless devices if we've discovered a wireless aid with the same serial number
            if (CommViewModel.CheckForMatchingAid<WirelessDetectedDevicesViewModel>(data.SerialNumber, out var wirelessAid, out var wirelessDetectedAid))
            {
                // Will end all wireless discovery for this aid, triggering a clean up of subscription
                wirelessDetectedAid.SetIsSelected(false);
                wirelessAid.DevicesDetected.Remove(wirelessDetectedAid);
            }

            // A missing communications manager is treated like a shutdown, so no aid is added.
            if (CommService.CommunicationsManager?.IsShuttingDown ?? true)
            {
                return;
            }

            var device = new WiredDetectedAidViewModel(data, ShowPatientName);
            var addingProgrammerInformation = CommService.CommunicationsManager.ProgrammerModel.ProgrammerInformation;
            device.ProgrammerSerialNumber = addingProgrammerInformation.Programmer.Serial;

            device.CanSelectChanged += DeviceDetected_CanSelectChanged;
            device.SideChanged += DeviceDetected_SideChanged;
            device.IsSelectedChanged += DeviceDetected_IsSelectedChanged;

            // Handlers are attached before insertion so selection changes made during ordering are
            // observed.
            AddWiredDeviceDetected(device);
            if (BenchmarkController.CheckRunBenchmarks())
            {
#pragma warning disable CS0618 // Hardware Framework Required
                if (BenchmarkController.IsValidWiredDevice(addingProgrammerInformation.ProgrammerType))
                {
                    device.SetIsSelected(true);
                    if (BenchmarkController.AutomaticallyLaunchToQuickFit())
                    {
                        CommViewModel.LaunchNormalFittingCommand.Execute(null);
                    }
                }
#pragma warning restore CS0618 // Hardware Framework Required
            }
        }

        /// <summary>
        /// Ordering puts right aids first and left aids last, with a status or side validity
        /// mismatch against the first entry deciding the direction.
        /// </summary>
        private void AddWiredDeviceDetected(WiredDetectedAidViewModel device)
        {
            if (!DevicesDetected.Any())
            {
                // Empty, so don't worry about adding anywhere special.
                DevicesDetected.Add(device);
            }
            else
            {
                var first = DevicesDetected.First();
                // For example, when the first entry is still sensing and a fully paired right aid
                // arrives, it goes to index 0.
                if (device.DiscoveryStatus != first.DiscoveryStatus)
                {
                    // Different discovery status, so our direction changes.
                    if (device.ConnectionSide == Side.Right)
                    {
                        // it's a right aid, so put it at the beginning
                        DevicesDetected.Insert(0, device);
                    }
                    else
                    {
                        // otherwise put it at the end
                        DevicesDetected.Add(device);
                    }
                }
                else if (device.IsSideValid == first.IsSideValid)
                {
                    // Same discovery status, so go by side.
                    if (device.IsRight)
                    {
                        DevicesDetected.Insert(0, device);
                    }
                    else
                    {
                        DevicesDetected.Add(device);
                    }
                }
                else if (device.IsSideValid)
                {
                    // Same discovery status, so go by side.
                    DevicesDetected.Insert(0, device);
                }
                else
                {
                    // Same discovery status, so go by side.
                    DevicesDetected.Add(device);
                }

                // If we have a paired device and the first is selected, query if the second should also be auto selected 
                if (FindPairedAid(device, out var pairedAid) && pairedAid.IsSelected &&
                    pairedAid.CanSelect && device.Side != pairedAid.Side)
                {
                    device.SetIsSelected(true);
                }
            }

            // Because this isn't an AmHEARs aid, there won't be any need to hang around for sensing information, DSP 7019 might have enabled us to rethink this at a later time.
            AutoSelectIfPossible(device);
        }

        private void DeviceDetected_SideChanged(object sender, EventArgs e)
        {
            if (sender is WiredDetectedAidViewModel detectedDevice)
            {
                if (!detectedDevice.CanSelect)
                {
                    // An aid that cannot be selected is cleared without raising events, to avoid
                    // re-entering selection handlers during the move.
                    detectedDevice.SetSelectedNoEvents(false);
                }
                else
                {
                    // The user has chosen to make an arbitrary side change.
                    detectedDevice.IsSelected = true;
                }

                // We need to remove it and re-insert it to put it in the right order.
                DevicesDetected.Remove(detectedDevice);
                AddWiredDeviceDetected(detectedDevice);
            }
        }
    }
}
