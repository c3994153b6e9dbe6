using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    /// <summary>
    /// A command to retrieve the LPI capabilities of the device.
    /// </summary>
    /// <remarks>
    /// Use myPiccoloProtocol.Services.Programming.Lpi.GetCapabilitiesV1 instead.
    /// </remarks>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCapabilitiesV1 instead.")]
    public class ReadParameterInterfaceCapabilitiesCommandFactory : IReadParameterInterfaceCapabilitiesCommandFactory
    {
        /// <summary>
        /// Gets the command code.
        /// </summary>
        public byte CommandCode { get; } = 0x41;

        /// <summary>
        /// Gets the capability bit index.
        /// </summary>
        public int CapabilityBitIndex { get; } = 1;

        /// <summary>
        /// Gets the capability type.
        /// </summary>
        public CapabilityType CapabilityType { get; } = CapabilityType.LogicalParameterInterface;

        /// <summary>
        /// The logger.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Creates this command.
        /// </summary>
        /// <returns>
        /// A command returning the indexes of the capabilities reported by the parameter interface.
        /// </returns>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // This is a single-byte request with no arguments. Decoding the reply into a set of
            // capability indexes is left to the returned command type.
            var formattedCommand = new[] { CommandCode };
            // The message is built in a lambda, so the hex text is formatted only when debug
            // logging is enabled.
            _logger.Debug(() => FormattableString.Invariant($"Creating get logical parameter interface capabilities command: {formattedCommand.ToHexString(" ")}."));
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming, formattedCommand, false);
        }
    }
}
