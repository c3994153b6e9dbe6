using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// <see cref="IGetCapabilitiesCommand"/> implementation that uses a
    /// slave command to gather the Capabilities from the device.
    /// </summary>
    public class SsiGetCapabilitiesCommand : GetCapabilitiesCommandBase
    {
        /// <summary>
        /// This value is used both as the expected response length and as the default command code.
        /// </summary>
        protected const byte GetCapabilitiesBufferLength = 0x05;

        /// <summary>
        /// Initializes a new instance of the <see cref="SsiGetCapabilitiesCommand"/> class.
        /// </summary>
        /// <param name="bitFlagToCapabilityDictionary">The supported capability flags.</param>
        public SsiGetCapabilitiesCommand(Dictionary<UInt64, Capability> bitFlagToCapabilityDictionary) : base(bitFlagToCapabilityDictionary)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SsiGetCapabilitiesCommand"/> class.
        /// </summary>
        /// <param name="commandCode">Command code to execute</param>
        /// <param name="bitFlagToCapabilityDictionary">The supported capability flags.</param>
        protected SsiGetCapabilitiesCommand(byte commandCode, Dictionary<UInt64, Capability> bitFlagToCapabilityDictionary) : this(bitFlagToCapabilityDictionary)
        {
            // The field initializer runs first and sets 0x05, so a subclass code replaces that
            // default here.
            _getCapabilitiesCommandCode = commandCode;
        }

        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _commandProcessor;

        /// <inheritdoc />
        protected override byte[] GetCapabilitiesBuffer() => _commandProcessor.ProcessSlaveCommand(new byte[] { _getCapabilitiesCommandCode }, GetCapabilitiesBufferLength);
        /// <summary>
        /// The public constructor leaves this at 0x05.
        /// </summary>
        private readonly byte _getCapabilitiesCommandCode = 0x05;

    }
}
