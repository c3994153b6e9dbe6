/*
 * Reboots the device by sending a single-byte slave command, and is available only with the Reset
 * capability.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonRebootCommand : IRebootCommand, ICapabilityDependentCommand
    {
        public static readonly byte RebootCommandCode = 0x03;
        /// <summary>
        /// Built once from RebootCommandCode and reused for every reboot request.
        /// </summary>
        private readonly byte[] _formattedSlaveCommand = { RebootCommandCode };

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// With error set to true, any source that calls this method fails to compile; the body
        /// would block on RebootDeviceAsync.
        /// </summary>
        [System.Obsolete("RebootDevice() is now obsolete. Please use RebootDeviceAsync() instead.", error: true)]
        public void RebootDevice()
        {
            RebootDeviceAsync().AwaitSynchronously();
        }

        public async Task RebootDeviceAsync()
        {
            // Unlike most commands in this namespace, this one passes false as the second
            // argument.
            await _connection.ExecuteSlaveCommandAsync(_formattedSlaveCommand, false).ConfigureAwait(false);
            _logger.Debug("Reboot Device");
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.Reset);
        }
    }
}
