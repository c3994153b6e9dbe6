using System;
using System.IO;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Represents the SSI command which gets the test results from CD test.
    /// </summary>
    public class GetCarrierDetectionTestResultsCommand : ICarrierDetectionTestResultsCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The SSI 2.0 command code to get CD test results.
        /// </summary>
        public const byte GetCdTestResultsSubCommandCode = 0x02;

        /// <summary>
        /// The SSI 2.0 command code for NFMI functions.
        /// </summary>
        public const byte NfmiParentCommandCode = 0x26;

        [NeedsDependency]
        private readonly IExecuteSubCommand _executeSubCommand;

        /// <inheritdoc />
        public CarrierDetetectionTestResults GetCarrierDetectionTestResults()
        {
            // No request payload is sent; two 16-bit counters are expected back.
            var result = _executeSubCommand.ProcessCommand(
                NfmiParentCommandCode,
                GetCdTestResultsSubCommandCode,
                Array.Empty<byte>(),
                4);

            result.ThrowIfNull(nameof(result));

            if (result.Length != 4)
            {
                throw new InvalidDataException("GetCarrierDetectionTestResults: Data returned from the device was not in the correct format");
            }

            // The ushort cast keeps counts above 32767 positive, because GetShort returns a signed
            // value.
            var lowPowerPickUpCount = (ushort)result.GetShort(0, true);
            // Both counters are big-endian: {0x00, 0x05, ...} reads 5.
            var executionCount = (ushort)result.GetShort(2, true);

            return new CarrierDetetectionTestResults(lowPowerPickUpCount, executionCount);
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(System.Collections.Generic.HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiGetCarrierDetectionTestResults);
        }
    }
}
