using System;
using System.IO;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Represents the SSI wired command to get the radio info from the DUT.
    /// </summary>
    public class GetRadioInformationCommand : IGetRadioInformationCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The SSI 2.0 command code for NFMI functions.
        /// </summary>
        public const byte NfmiParentCommandCode = 38;

        /// <summary>
        /// The SSI 2.0 command code to get NFMI Radio info
        /// </summary>
        public const byte GetRadioInfoSubCommandCode = 7;

        private const bool IsBigEndian = true;

        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;

        /// <inheritdoc />
        public RadioInformation GetNfmiRadioInfo()
        {
            // No request payload is sent; five big-endian 16-bit fields are expected.
            var result = _subCommandExecutor.ProcessCommand(NfmiParentCommandCode, GetRadioInfoSubCommandCode, Array.Empty<byte>(), 10);

            result.ThrowIfNull(nameof(result));

            // Ten bytes are required for five 2-byte fields at offsets 0, 2, 4, 6 and 8.
            if (result.Length != 10)
            {
                throw new InvalidDataException("GetNfmiRadioInfo: Data returned from the device was not in the correct format.");
            }

            var eirp = result.GetShort(0, IsBigEndian);
            var eCAlert = result.GetShort(2, IsBigEndian);
            var waveForm = result.GetShort(4, IsBigEndian);
            var waveFormPhase = result.GetShort(6, IsBigEndian);
            var tinkleTime = result.GetShort(8, IsBigEndian);
            // The fields are passed in reply order, matching the RadioInformation constructor's
            // parameter order.
            return new RadioInformation(eirp, eCAlert, waveForm, waveFormPhase, tinkleTime);
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(System.Collections.Generic.HashSet<Capability> capabilities)
        {
            // The radio-information read is offered only when the device reports that capability.
            return capabilities.Contains(Capability.NfmiGetRadioInfo);
        }
    }
}
