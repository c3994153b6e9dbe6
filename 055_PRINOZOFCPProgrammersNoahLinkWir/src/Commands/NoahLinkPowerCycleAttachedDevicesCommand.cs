/*
 * Power cycles the devices on both channels through their controllers. Both channels lose battery
 * voltage, the code waits one fixed pause, and then both get it back. The synchronous method
 * blocks on the asynchronous one, and every failure reaches the caller as a ProgrammerException.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Commands;

namespace PRINOZO.FCP.Programmers.NoahLinkWired.Commands
{
    /// <summary>
    /// Restarts the devices on both channels by switching their battery voltage off and on again.
    /// </summary>
    public class NoahLinkPowerCycleAttachedDevicesCommand : IPowerCycleAttachedDevicesCommand
    {
        /// <summary>
        /// There is one shared pause: both channels are off before it starts and back on after it
        /// ends, so they are off together for at least 100 ms.
        /// </summary>
        private static readonly TimeSpan OffDuration = TimeSpan.FromMilliseconds(100);

        private readonly INoahLinkI2C2Controller _rightChannelController;
        private readonly INoahLinkI2C2Controller _leftChannelController;

        public NoahLinkPowerCycleAttachedDevicesCommand(INoahLinkI2C2Controller rightChannelController, INoahLinkI2C2Controller leftChannelController)
        {
            _rightChannelController = rightChannelController.ThrowIfNull(nameof(rightChannelController));
            _leftChannelController = leftChannelController.ThrowIfNull(nameof(leftChannelController));
        }

        public void PowerCycleAttachedDevices() => PowerCycleAttachedDevicesAsync().AwaitSynchronously();

        public async Task PowerCycleAttachedDevicesAsync()
        {
            try
            {
                _rightChannelController.EnableBatteryVoltage(false);
                _leftChannelController.EnableBatteryVoltage(false);
                // ConfigureAwait(false) lets the rest run without the captured context, so the
                // blocking wrapper above cannot deadlock on a UI thread.
                await Task.Delay(OffDuration).ConfigureAwait(false);
                _rightChannelController.EnableBatteryVoltage(true);
                _leftChannelController.EnableBatteryVoltage(true);
            }
            catch (Exception e)
            {
                // Failures from either controller or from the delay are wrapped the same way, with
                // the original kept as the inner exception.
                throw new ProgrammerException("NoahLinkPowerCycleAttachedDevicesCommand - Error during power cycle", e);
            }
        }
    }
}
