using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using static PRINOZO.Common.Logging.ExtendCategorizedLogger;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// A command that gets IMU inclusive capabilities from the DUT.
    /// </summary>
    public class GetImuInclusiveCapabilitiesCommand : GetCapabilitiesCommandBase
    {
        /// <summary>
        /// The SSI 2.0 command code for IMU functions.
        /// </summary>
        private const byte ImuParentCommandCode = 39; // 0x27

        /// <summary>
        /// The SSI2.0 command code to get IMU capabilities.
        /// </summary>
        private const byte GetImuCapabilitiesCommandCode = 0;

        [SubMembersNeedDependencies]
        private readonly IGetCapabilitiesCommand _getWrappedCapabilitiesCommand;

        [NeedsDependency]
        [SubMembersNeedDependencies]
        private readonly IExecuteSubCommand _executeSubCommand;
        
        /// <summary>
        /// Creates a new instance of <see cref="GetImuInclusiveCapabilitiesCommand"/>.
        /// </summary>
        /// <param name="wrappedCapabilitiesCommand">The non-IMU capabilities command.</param>
        /// <param name="bitFlagToCapabilityDictionary">(Optional) The dictionary which maps the IMU bit flag to capabilities.</param>
        public GetImuInclusiveCapabilitiesCommand(IGetCapabilitiesCommand wrappedCapabilitiesCommand, Dictionary<ulong, Capability> bitFlagToCapabilityDictionary)
        : base(bitFlagToCapabilityDictionary)
        {
            // The wrapped command supplies the base capabilities, so it must be present.
            _getWrappedCapabilitiesCommand = wrappedCapabilitiesCommand.ThrowIfNull(nameof(wrappedCapabilitiesCommand));
        }

        /// <inheritdoc />
        protected override byte[] GetCapabilitiesBuffer()
        {
            // The 2-byte reply is big-endian; reversing it suits the little-endian translation in
            // the base class.
            return _executeSubCommand.ProcessCommand(ImuParentCommandCode, GetImuCapabilitiesCommandCode, new byte[0], 2).Reverse().ToArray();
        }

        /// <inheritdoc />
        protected override HashSet<Capability> GetCapabilitiesFromAid()
        {
            // Copied into a new set, so adding IMU capabilities does not change the wrapped
            // command's own set.
            var capabilities = new HashSet<Capability>(_getWrappedCapabilitiesCommand.GetCapabilities());

            // The IMU capability query is sent only when the base capabilities report IMU support.
            if (capabilities.Contains(Capability.ImuCommand))
            {
                capabilities.UnionWith(base.GetCapabilitiesFromAid());                
            }

            return capabilities;
        }
    }
}
