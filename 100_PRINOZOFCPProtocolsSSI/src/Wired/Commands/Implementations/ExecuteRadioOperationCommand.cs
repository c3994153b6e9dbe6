using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// A slave command that sends version spec commands
    /// to the device under test.
    /// </summary>
    public class ExecuteRadioOperationCommand : IExecuteRadioOperationCommand
    {
        /// <summary>
        /// Specifies the HA-SSI 2.3 Radio Operation command code.
        /// This is used as the default for the parent command code (PCmd) 
        /// in this command.
        /// </summary>
        public const byte DefaultExecuteRadioOperationCommandCode = 0x19;

        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _processor;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executor;

        private readonly ISlaveCommandFormattingStrategy _formattingStrategy;
        private readonly byte _subCommandCode;
        private readonly byte _executeRadioOperationCommandCode;

        /// <summary>
        /// Creates a new instance of <see cref="ExecuteRadioOperationCommand"/>
        /// </summary>
        /// <param name="formattingStrategy">
        /// The <see cref="ISlaveCommandFormattingStrategy"/> to use when
        /// constructing commands to send to the DUT.
        /// </param>
        /// <param name="subCommandCode">The command code of the requested sub-command.</param>
        /// <param name="executeRadioOperationCommandCode">The command code of the version spec command.</param>
        public ExecuteRadioOperationCommand(
            ISlaveCommandFormattingStrategy formattingStrategy,
            byte subCommandCode,
            byte executeRadioOperationCommandCode = DefaultExecuteRadioOperationCommandCode)
        {
            // Validated at construction so that building a buffer later never meets a null
            // strategy.
            _formattingStrategy = formattingStrategy.ThrowIfNull(nameof(formattingStrategy));
            _subCommandCode = subCommandCode;
            // Defaults to 0x19, so callers normally pass only the sub-command code.
            _executeRadioOperationCommandCode = executeRadioOperationCommandCode;
        }
        
        /// <inheritdoc />
        public byte[] ProcessCommand(int resultSizeInBytes)
        {
            // Every call formats a fresh buffer, so each call sends the same parent code,
            // sub-command code and trailing 0x00 with no payload.
            return _processor.ProcessSlaveCommand(
                CreateSlaveCommandBuffer(),
                resultSizeInBytes);
        }

        /// <inheritdoc />
        public void ExecuteCommand()
        {
            // Fire-and-forget variant: nothing is read back, unlike ProcessCommand.
            _executor.ExecuteSlaveCommand(CreateSlaveCommandBuffer(), true);
        }

        private byte[] CreateSlaveCommandBuffer()
        {
            // The data length and the offset are 0x00; this command never adds a payload of its
            // own.
            return _formattingStrategy
                .CreateSlaveCommandBuffer(
                    _executeRadioOperationCommandCode,
                    _subCommandCode,
                    0x00,
                    0x00);
        }
    }
}
