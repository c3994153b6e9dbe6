using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// <see cref="ISineGeneratorActiveStatusToggle"/> implementation that uses a slave
    /// command to toggle the state.
    /// </summary>
    public class SineGeneratorCommand : SineGeneratorActiveStatusBufferFlag, ISineGeneratorActiveStatusToggle, ICapabilityDependentCommand
    {
        /// <summary>
        /// The slave command code.
        /// </summary>
        protected const byte DefaultSineGeneratorCommandCode = 0x0B;

        /// <summary>
        /// The command code.
        /// </summary>
        protected readonly byte SineGeneratorCommandCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="SineGeneratorCommand"/> class.
        /// </summary>
        /// <param name="commandCode">The command code, defaults to 0x0B.</param>
        public SineGeneratorCommand(byte commandCode = DefaultSineGeneratorCommandCode) : base()
        {
            // A caller-supplied code replaces 0x0B for this command.
            SineGeneratorCommandCode = commandCode;
        }

        /// <summary>
        /// The executor used to send slave commands.
        /// </summary>
        [NeedsDependency]
        protected readonly ICanExecuteSlaveCommand SlaveCommandExecutor;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) => capabilities.Contains(Capability.ToggleSine);

        /// <inheritdoc />
        public virtual bool IsSineGeneratorActive
        {
            // Reads the cached status-buffer flag (bit 0x2000 by default); it does not query the
            // device.
            get => base.IsSineGeneratorActive;
            set
            {
                // The command is sent first; if it throws, the cached status stays unchanged.
                SlaveCommandExecutor.ExecuteSlaveCommand(new byte[] { SineGeneratorCommandCode, (byte)(value ? 0x01 : 0x00) }, true);
                LogAndSetStatusChanged(value);
            }
        }

        /// <summary>
        /// Logs and sets out status property changed.
        /// </summary>
        /// <param name="value"></param>
        protected void LogAndSetStatusChanged(bool value)
        {
            _logger.Debug("Set Sine Generator Active -> {0}", value);
            // The status is set from the requested value, not from a read back of the device.
            IsStatusSet = value;
        }
    }
}
