using System;
using System.IO;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Represents the SSI wired command to get the NFMI status from the DUT.
    /// </summary>
    public class GetNfmiStatusCommand : IGetNfmiStatusCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The SSI 2.0 command code for NFMI functions.
        /// </summary>
        public const byte NfmiParentCommandCode = 38;

        /// <summary>
        /// The SSI 2.0 command code to get NFMI Radio state
        /// </summary>
        public const byte GetNfmiStatusSubCommandCode = 13;

        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;
        
        /// <inheritdoc />
        public NfmiRadioStatus GetNfmiRadioStatus()
        {
            // One byte is requested and used directly as the radio status.
            var result = _subCommandExecutor.ProcessCommand(NfmiParentCommandCode, GetNfmiStatusSubCommandCode, Array.Empty<byte>(), 1);

            result.ThrowIfNull(nameof(result));
            // Values above 4 are rejected, so only 0 to 4 are cast. An empty reply throws
            // IndexOutOfRangeException here, not InvalidDataException.
            if (result[0] > 0x04)
            {
                throw new InvalidDataException("GetNfmiRadioStatus: Data returned from the device was not in the correct format.");
            }

            return (NfmiRadioStatus)result[0];
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(System.Collections.Generic.HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiGetStatus);
        }
    }
}
