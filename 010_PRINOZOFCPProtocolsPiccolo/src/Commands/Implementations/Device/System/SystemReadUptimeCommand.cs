/*
 * Reads the device uptime as a TimeSpan by executing one parameterless command built by the
 * factory and returning the processor's typed result.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    ///<inheritdoc cref="ISystemReadUptimeCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetUpTimeV1 instead.")]
    public class SystemReadUptimeCommand : ISystemReadUptimeCommand
    {
        /// <summary>
        /// No code here assigns these readonly fields; they must be set externally, as every member
        /// dereferences them.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemReadUptimeCommandFactory _commandFactory;

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc cref="ISystemReadUptimeCommand.ReadUptimeAsync" />
        public Task<TimeSpan> ReadUptimeAsync()
        {
            var command = _commandFactory.CreateCommand();
            // Any conversion to TimeSpan happens outside this class; the processor's task is
            // returned as is.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
