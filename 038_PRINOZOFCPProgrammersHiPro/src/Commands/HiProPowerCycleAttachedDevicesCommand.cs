/*
 * Restarts the attached devices in three awaited steps, in this order: battery voltage off, a wait
 * of OffDuration, battery voltage on. Any exception from these steps reaches the caller wrapped in
 * a ProgrammerException. PowerCycleAttachedDevices blocks on the same asynchronous path.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;

namespace PRINOZO.FCP.Programmers.HiPro.Commands
{
    /// <summary>
    /// Restarts the attached devices by switching the battery voltage off and on again.
    /// </summary>
    public class HiProPowerCycleAttachedDevicesCommand : IPowerCycleAttachedDevicesCommand
    {
        /// <summary>
        /// The devices stay unpowered for this 100 ms between the off and on calls.
        /// </summary>
        private static readonly TimeSpan OffDuration = TimeSpan.FromMilliseconds(100);

        private readonly IHiProWrapper _hiPro;

        public HiProPowerCycleAttachedDevicesCommand(IHiProWrapper hiPro)
        {
            _hiPro = hiPro.ThrowIfNull(nameof(hiPro));
        }

        /// <summary>
        /// Blocks the calling thread through AwaitSynchronously until the asynchronous cycle ends.
        /// </summary>
        public void PowerCycleAttachedDevices() => PowerCycleAttachedDevicesAsync().AwaitSynchronously();

        public async Task PowerCycleAttachedDevicesAsync()
        {
            try
            {
                await _hiPro.EnableBatteryVoltageAsync(false).ConfigureAwait(false);
                await Task.Delay(OffDuration).ConfigureAwait(false);
                await _hiPro.EnableBatteryVoltageAsync(true).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw new ProgrammerException("HiProPowerCycleAttachedDevicesCommand - Error during power cycle", e);
            }
        }
    }
}
