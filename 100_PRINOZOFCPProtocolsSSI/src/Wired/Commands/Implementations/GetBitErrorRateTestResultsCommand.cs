/*
 * Fetches the bit-error-rate test results with an empty NFMI sub-command and turns the 35-byte
 * reply into a BitErrorRateTestResults object. Every multi-byte field is read at a fixed offset
 * with the same byte-order flag. The reply is refused if it is null or is not exactly 35 bytes
 * long.
 */
using System;
using System.IO;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Represents the SSI wired command to get the BER test results from the DUT.
    /// </summary>
    public class GetBitErrorRateTestResultsCommand : IGetBitErrorRateTestResultsCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The SSI 2.0 command code for NFMI functions.
        /// </summary>
        public const byte NfmiParentCommandCode = 38;

        /// <summary>
        /// The SSI 2.0 command code to get BER test results.
        /// </summary>
        public const byte GetBerTestResultsSubCommandCode = 6;

        /// <summary>
        /// This flag is passed as the byte-order argument to every GetShort and GetInt call below,
        /// so all fields in the reply share one byte order.
        /// </summary>
        private const bool IsBigEndian = true;

        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;
        
        /// <inheritdoc />
        public BitErrorRateTestResults GetBitErrorRateTestResults()
        {
            var result = _subCommandExecutor.ProcessCommand(
                NfmiParentCommandCode,
                GetBerTestResultsSubCommandCode,
                Array.Empty<byte>(),
                35);

            result.ThrowIfNull(nameof(result));

            // The offsets below account for every byte. Six shorts fill offsets 0 to 11, five ints
            // fill 12 to 31, one short fills 32 to 33, and one byte sits at 34, which makes 35
            // bytes. A shorter reply would make those reads run past the end, so any other length
            // is rejected before decoding starts.
            if (result.Length != 35)
            {
                throw new InvalidDataException("GetBitErrorRateTestResultsCommand: Data returned from the device was not in the correct format");
            }

            var errorCounter = result.GetShort( 0, IsBigEndian);
            var channel = result.GetShort( 2, IsBigEndian);
            var rfCoil = result.GetShort( 4, IsBigEndian);
            var magField = result.GetShort( 6, IsBigEndian);
            var phase = result.GetShort( 8, IsBigEndian);
            var samplesChecked = result.GetShort(10, IsBigEndian);
            // The five shorts read from offsets 2 to 10 are packed into a single RadioInformation
            // value, in the order they were read.
            var eirp = new RadioInformation(channel, rfCoil, magField, phase, samplesChecked);
            var date = result.GetInt(12, IsBigEndian);
            var time = result.GetInt(16, IsBigEndian);
            var testDuration = result.GetInt(20, IsBigEndian);
            var testLength = result.GetInt(24, IsBigEndian);
            var testPayload = result.GetInt(28, IsBigEndian);
            var noiseLevelLimit = result.GetShort( 32, IsBigEndian);
            // The final byte is used as it is, with no conversion.
            var thresholdType = result[34];

            return new BitErrorRateTestResults(errorCounter, eirp, date, time, testDuration, testLength, testPayload, noiseLevelLimit, thresholdType);
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(System.Collections.Generic.HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiGetBerTestResults);
        }
    }
}
