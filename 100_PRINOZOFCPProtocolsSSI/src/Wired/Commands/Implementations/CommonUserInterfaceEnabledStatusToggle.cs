/*
 * Enables or disables the device user interface with a two-byte slave command, building on
 * UserInterfaceStatusBufferFlag constructed with 0x4000. The command code defaults to 0x21.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonUserInterfaceEnabledStatusToggle : UserInterfaceStatusBufferFlag, IUserInterfaceEnabledStatusToggle, ICapabilityDependentCommand
    {
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executeConnection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        private readonly byte _isUserInterfaceEnabledCommandCode;

        public CommonUserInterfaceEnabledStatusToggle(byte isUserInterfaceEnabledCommandCode = 0x021)
            : base(0x4000)
        {
            _isUserInterfaceEnabledCommandCode = isUserInterfaceEnabledCommandCode;
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base property, and code holding
        /// a base-class reference does not reach this setter. The setter only sends the command and
        /// stores nothing, so the getter keeps returning the base value.
        /// </summary>
        public new bool IsUserInterfaceEnabled
        {
            get
            {
                return base.IsUserInterfaceEnabled;
            }

            set
            {
                // Enabling sends 0x01 and disabling sends 0x00, the opposite byte polarity to the
                // mute toggle's isMuting.
                _executeConnection.ExecuteSlaveCommand(new[] { _isUserInterfaceEnabledCommandCode, (byte)(value ? 0x01 : 0x00) }, true);
                _logger.Debug("Set User Interface Enabled -> {0}", value);
            }
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.SetUI);
        }
    }
}
