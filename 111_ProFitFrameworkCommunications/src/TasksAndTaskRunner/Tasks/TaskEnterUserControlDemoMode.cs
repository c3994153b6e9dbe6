/*
 * Puts one side's device into user-control demo mode over the Piccolo protocol. It first checks
 * that the firmware supports the commands it needs, and throws a protocol exception if it does
 * not. It then subscribes to user-interface group events, turns on FIFO mode and clears the
 * wireless-control select/resume flag, in that order. The static checks can also be called without
 * running the task, either from a device model or from protocol services directly.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.Framework.Communications.Connection;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskEnterUserControlDemoMode : CommunicationsTask
    {
        public TaskEnterUserControlDemoMode(Side side)
            : base(side)
        {
        }

        /// <summary>
        /// Marks the task as one that changes device state.
        /// </summary>
        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var protocolServices = taskDataProvider.GetPiccoloProtocolServices(Side);
            if (!SupportsUserControlDemoMode(protocolServices))
            {
                throw new PiccoloProtocolCommandException($"User control demo mode is not supported on this firmware");
            }

            await protocolServices.Programming.Device.EventNotification.SubscribeV1.SubscribeToUserInterfaceGroupEventsAsync(true).ConfigureAwait(false);
            await protocolServices.Programming.Device.UserInterface.SetControlFlagsV1a.SetControlFlagsAsync(true, UiSetControlFlagsV1aControlFlags.FifoMode).ConfigureAwait(false);
            // By design, atm, this does not explicitly set User Control to "exit" when the FourachAction... Once exited, it should still be fine if wl ctrl resume attempts..
            await protocolServices.Programming.Device.UserInterface.SetControlFlagsV1a.SetControlFlagsAsync(false, UiSetControlFlagsV1aControlFlags.WirelessControlSelectResume).ConfigureAwait(false);
        }

        public static bool SupportsUserControlDemoMode(IDeviceModel deviceModel)
        {
            // Each step is null-conditional, so a missing connection or protocol, or a null
            // Piccolo view of the protocol, yields false instead of throwing.
            var piccoloProtocol = deviceModel.DeviceConnectionManager.DeviceConnection?.Protocol?.AsPiccoloProtocol();
            if (piccoloProtocol == null)
                return false;

            return SupportsUserControlDemoMode(piccoloProtocol.Services);
        }

        internal static bool SupportsUserControlDemoMode(IPiccoloProtocolServices protocolServices)
        {
            // Both the UI control-flag command and the RF status command must report support; a
            // command that is absent (null) counts as unsupported.
            var result = (protocolServices.Programming.Device.UserInterface.SetControlFlagsV1a?.IsSupported == true
                && protocolServices.Programming.Device.RF.GetStatusV1b?.IsSupported == true);
            return result;
        }
    }
}
