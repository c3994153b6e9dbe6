using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// <see cref="IStartAudioQualityTestCommand"/> implementation that can be run on a Wireless DORMEREX.
    /// </summary>
    public class StartAudioQualityTestCommand : IStartAudioQualityTestCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// The command code of the parent slave command.
        /// </summary>
        public const byte NfmiParentCommandCode = 0x26;

        /// <summary>
        /// The command code for 'NFMI Audio Quality Test' sub command.
        /// </summary>
        public const byte StartAudioQualityTestSubCommandCode = 0x0B;

        /// <summary>
        /// The parent and sub-command codes are passed separately, so the executor frames the
        /// request.
        /// </summary>
        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;

        /// <inheritdoc />
        public void StartAudioQualityTest(uint totalNumberOfAudioBytesToProcess)
        {
            // The count is packed into three big-endian bytes, so only values up to 0xFFFFFF can
            // be represented.
            _subCommandExecutor.ExecuteCommand(
                NfmiParentCommandCode,
                StartAudioQualityTestSubCommandCode,
                totalNumberOfAudioBytesToProcess.To24BitBigEndianInt());
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) => capabilities.Contains(Capability.NfmiStartAudioQualityTest);
    }
}
