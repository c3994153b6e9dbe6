using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Represents a new Get Capabilitites command that does not utilize a slave commands buffer to
    /// retrieve the response but rather uses a general purpose buffer.
    /// </summary>
    public class SsiGetCapabilitiesCommandV2 : SsiGetCapabilitiesCommand
    {
        /// <summary>
        /// The default command code.
        /// </summary>
        private const byte ImmediateCommandCode = 0x11;

        /// <summary>
        /// Initializes a new instance of the <see cref="SsiGetCapabilitiesCommandV2" />
        /// class.
        /// </summary>
        /// <param name="bitFlagToCapabilityDictionary">The supported capability flags.</param>
        public SsiGetCapabilitiesCommandV2(Dictionary<ulong, Capability> bitFlagToCapabilityDictionary) : base(bitFlagToCapabilityDictionary)
        {
        }

        /// <inheritdoc />
        protected override byte[] GetCapabilitiesBuffer()
            => _executor.ExchangeFromGeneralPurposeBuffer(new byte[] { ImmediateCommandCode }, GetCapabilitiesBufferLength);

        /// <summary>
        /// The response comes from the general purpose buffer instead of the slave command
        /// processor, with command 0x11, while keeping the 5-byte length of the base class.
        /// </summary>
        [NeedsDependency]
        private readonly IGeneralPurposeBufferExchange _executor;
    }
}
