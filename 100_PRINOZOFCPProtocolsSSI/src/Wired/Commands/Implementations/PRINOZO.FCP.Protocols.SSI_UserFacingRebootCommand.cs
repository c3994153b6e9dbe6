/*
 * Reboots the device by sending the one-byte slave command 0x28, expecting a response, and then
 * logs. Only the async method can be called, because the blocking one is marked obsolete as an
 * error.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class UserFacingRebootCommand : IRebootCommand
    {
        public static readonly byte UserFacingResetCommandCode = 0x28;
        /// <summary>
        /// Built once per instance. The static code is initialised before any instance exists, so
        /// the array always holds 0x28.
        /// </summary>
        private readonly byte[] _formattedSlaveCommand = { UserFacingResetCommandCode };

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// error: true makes any call to this method a compile error, so callers must use
        /// RebootDeviceAsync.
        /// </summary>
        [Obsolete("RebootDevice() is now obsolete. Please use RebootDeviceAsync() instead.", error: true)]
        public void RebootDevice()
        {
            RebootDeviceAsync().AwaitSynchronously();
        }

        public async Task RebootDeviceAsync()
        {
            await _connection.ExecuteSlaveCommandAsync(_formattedSlaveCommand, expectResponse: true)
                .ConfigureAwait(continueOnCapturedContext: false);

            _logger.Debug("Executed the user-facing reboot command.");
        }
    }
}
