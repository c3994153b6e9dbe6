using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using static PRINOZO.Common.Logging.ExtendCategorizedLogger;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// A command that gets NFMI inclusive capabilities from the DUT.
    /// </summary>
    public class GetNfmiInclusiveCapabilitiesCommand : GetCapabilitiesCommandBase
    {
        /// <summary>
        /// The SSI 2.0 command code for NFMI functions.
        /// </summary>
        public const byte NfmiParentCommandCode = 38; // 0x26

        /// <summary>
        /// The SSI2.0 command code to get NFMI capabilities.
        /// </summary>
        public const byte GetNfmiCapabilitiesCommandCode = 0;

        [NeedsDependency]
        [SubMembersNeedDependencies]
        private readonly IExecuteSubCommand _executeSubCommand;

        [SubMembersNeedDependencies]
        private readonly IGetCapabilitiesCommand _getWrappedCapabilitiesCommand;

        /// <summary>
        /// Creates a new instance of <see cref="GetNfmiInclusiveCapabilitiesCommand"/>.
        /// </summary>
        /// <param name="wrappedCapabilitiesCommand">The non-NFMI capabilities command.</param>
        /// <param name="bitFlagToCapabilityDictionary">(Optional) The dictionary which maps the NFMI bit flag to capabilities.</param>
        public GetNfmiInclusiveCapabilitiesCommand(IGetCapabilitiesCommand wrappedCapabilitiesCommand, Dictionary<ulong, Capability> bitFlagToCapabilityDictionary)
            : base(bitFlagToCapabilityDictionary)
        {
            // The wrapped command supplies the base capabilities, so it must be present.
            _getWrappedCapabilitiesCommand = wrappedCapabilitiesCommand.ThrowIfNull(nameof(wrappedCapabilitiesCommand));
        }

        /// <inheritdoc />
        protected override byte[] GetCapabilitiesBuffer()
        {
            // The 4-byte reply is big-endian; it is reversed for the base class, which reads byte
            // 0 as least significant.
            return _executeSubCommand.ProcessCommand(NfmiParentCommandCode, GetNfmiCapabilitiesCommandCode, new byte[0], 4).Reverse().ToArray();
        }

        /// <inheritdoc />
        protected override HashSet<Capability> GetCapabilitiesFromAid()
        {
            // Copied so the wrapped command's cached set is left unchanged.
            var capabilities = new HashSet<Capability>(_getWrappedCapabilitiesCommand.GetCapabilities());

            // The NFMI capability query is sent only when the base capabilities report NFMI test
            // support.
            if (capabilities.Contains(Capability.NfmiTest))
            {
                capabilities.UnionWith(base.GetCapabilitiesFromAid());
            }

            return capabilities;
        }
    }
}
