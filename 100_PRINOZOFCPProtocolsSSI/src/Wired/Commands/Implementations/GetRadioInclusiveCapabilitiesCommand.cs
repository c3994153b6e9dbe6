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
    /// A command that gets Radio inclusive capabilities from the DUT.
    /// </summary>
    public class GetRadioInclusiveCapabilitiesCommand : GetCapabilitiesCommandBase
    {
        [SubMembersNeedDependencies]
        private readonly IGetCapabilitiesCommand _getBasicCapabilitiesCommand;

        [SubMembersNeedDependencies]
        private readonly IExecuteRadioOperationCommand _executeRadioOperationCommand;

        /// <summary>
        /// Creates a new instance of <see cref="GetRadioInclusiveCapabilitiesCommand"/>.
        /// </summary>
        /// <param name="getBasicCapabilitiesCommand">The non-Radio capabilities command.</param>
        /// <param name="formattingStrategy">THe command formatting strategy to use when constructing command buffers.</param>
        /// <param name="bitFlagToCapabilityDictionary">(Optional) The dictionary which maps the Radio bit flag to capabilities.</param>
        public GetRadioInclusiveCapabilitiesCommand(IGetCapabilitiesCommand getBasicCapabilitiesCommand, ISlaveCommandFormattingStrategy formattingStrategy, Dictionary<ulong, Capability> bitFlagToCapabilityDictionary)
            : this(getBasicCapabilitiesCommand, new ExecuteRadioOperationCommand(formattingStrategy, 0x07), bitFlagToCapabilityDictionary)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="GetRadioInclusiveCapabilitiesCommand"/>.
        /// </summary>
        /// <param name="getBasicCapabilitiesCommand">The non-Radio capabilities command.</param>
        /// <param name="executeRadioOperationCommand">The radio command to be called by the given Get Capability command.</param>
        /// <param name="bitFlagToCapabilityDictionary">(Optional) The dictionary which maps the Radio bit flag to capabilities.</param>
        public GetRadioInclusiveCapabilitiesCommand(IGetCapabilitiesCommand getBasicCapabilitiesCommand, IExecuteRadioOperationCommand executeRadioOperationCommand, Dictionary<ulong, Capability> bitFlagToCapabilityDictionary)
            : base(bitFlagToCapabilityDictionary)
        {
            // Both dependencies come through the constructor, so null is rejected at once.
            _getBasicCapabilitiesCommand = getBasicCapabilitiesCommand ?? throw new System.ArgumentNullException(nameof(getBasicCapabilitiesCommand));
            _executeRadioOperationCommand = executeRadioOperationCommand ?? throw new System.ArgumentNullException(nameof(executeRadioOperationCommand));
        }

        /// <inheritdoc />
        protected override byte[] GetCapabilitiesBuffer()
        {
            // The radio operation returns 2 bytes, big-endian; reversing them suits the
            // little-endian translation in the base class.
            return _executeRadioOperationCommand.ProcessCommand(2).Reverse().ToArray();
        }
        
        /// <inheritdoc />
        protected override HashSet<Capability> GetCapabilitiesFromAid()
        {
            // Copied so the basic command's cached set is left unchanged.
            var capabilities = new HashSet<Capability>(_getBasicCapabilitiesCommand.GetCapabilities());

            // The radio capability query is sent only when the basic capabilities report radio
            // command support.
            if(capabilities.Contains(Capability.RadioCommands))
            {
                capabilities.UnionWith(base.GetCapabilitiesFromAid());
            }

            return capabilities;
        }
    }
}
