using System;
using System.IO;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Represents the SSI wired command to get the ANALOG_AUDIO_QUALITY_TEST results from the DUT.
    /// </summary>
    public class GetAudioQualityTestResultsCommand : IGetAudioQualityTestResultsCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The SSI 2.0 command code for NFMI functions.
        /// </summary>
        public const byte NfmiParentCommandCode = 38;

        /// <summary>
        /// The SSI 2.0 command code to get audio quality test results
        /// </summary>
        public const byte GetAudioQualityTestSubCommandCode = 12;

        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;

        /// <inheritdoc />
        public byte[] GetAudioQualityTestResults()
        {
            // No request payload is sent; exactly 6 result bytes are requested.
            var result = _subCommandExecutor.ProcessCommand(
                NfmiParentCommandCode,
                GetAudioQualityTestSubCommandCode,
                Array.Empty<byte>(),
                6);

            result.ThrowIfNull(nameof(result));

            // The bytes are returned raw, without parsing, so a length check is the only
            // validation possible.
            if (result.Length != 6)
            {
                throw new InvalidDataException("GetAudioQualityTestResultsCommand: Data returned from the device was not in the correct format");
            }

            return result;
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(System.Collections.Generic.HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiGetAudioQualityTestResults);
        }
    }
}
