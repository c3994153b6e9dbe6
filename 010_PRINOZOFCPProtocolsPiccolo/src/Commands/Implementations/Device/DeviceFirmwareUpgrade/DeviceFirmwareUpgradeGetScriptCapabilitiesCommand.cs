using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    /// Specializes IDeviceFirmwareUpgradeGetScriptCapabilitiesCommand for PICCOLO using a piccolo factory
    /// </summary>
    /// <seealso cref="IDeviceFirmwareUpgradeGetScriptCapabilitiesCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetScriptCapabilitiesV1 instead.")]
    public class DeviceFirmwareUpgradeGetScriptCapabilitiesCommand: IDeviceFirmwareUpgradeGetScriptCapabilitiesCommand
    {
        /// <summary>
        /// Instance state is just the two dependencies; the filter set below is static and shared
        /// by all instances.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IDeviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory _commandFactory;

        /// <summary>
        /// Built once per type from every DfuGetScriptCapabilities value except 11, so value 11 is
        /// treated as unknown even when the device reports it. Example: if the enum holds 0 to 11,
        /// the set holds 0 to 10.
        /// </summary>
        private static readonly HashSet<int> _scriptCapabilityIntegerValues = Enum.GetValues(typeof(DfuGetScriptCapabilities))
            .Cast<DfuGetScriptCapabilities>()
            .Select(val => (int)val)
            .Except(new[] { 11 }) // Not fully supported by PRINOZO
            .ToHashSet();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFirmwareUpgradeGetScriptCapabilitiesCommand"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="commandProcessor">The IPiccoloCommandProcessor implementation to execute the command.</param>
        public DeviceFirmwareUpgradeGetScriptCapabilitiesCommand(
            IDeviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory commandFactory,
            IPiccoloCommandProcessor commandProcessor)
        {
            _commandFactory = commandFactory.ThrowIfNull(nameof(commandFactory));
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
        }

        /// <summary>
        /// Gets the command code.
        /// </summary>
        /// <value>
        /// The command code.
        /// </value>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Returns a list of script capabilities indicating the script commands that are supported for the Device Firmware Upgrade command
        /// </summary>
        /// <returns>DeviceFirmwareUpgradeScriptCapabilities containing script commands supported for the DFU command</returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<ISet<int>> GetScriptCapabilitiesAsync()
        {
            var command = _commandFactory.CreateCommand();
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Converts a set of capability integers to known DfuGetScriptCapabilities.
        /// </summary>
        /// <param name="scriptCapabilities">The script capabilities.</param>
        /// <param name="logger">Used to log capabilities that our enum doesn't know about.</param>
        /// <returns>A HashSet of known DfuGetScriptCapabilities.</returns>
        public static ISet<DfuGetScriptCapabilities> GetScriptCommandsFromCapabilities(
            IEnumerable<int> scriptCapabilities,
            ICategorizedLogger logger)
        {
            // Static helper, so it checks its own arguments instead of relying on the constructor.
            scriptCapabilities.ThrowIfNull(nameof(scriptCapabilities));
            logger.ThrowIfNull(nameof(logger));

            // Known values that are supported
            var scriptCapabilityValues = new HashSet<DfuGetScriptCapabilities>();

            // Make sure the capabilities of the accessory are relevant
            foreach (var value in scriptCapabilities)
            {
                // Only values in the filtered set become enum members, so casting an unlisted
                // integer into the enum cannot happen here.
                if (_scriptCapabilityIntegerValues.Contains(value))
                {
                    // Duplicates in the input collapse because the result is a set. Example: input
                    // 2, 2, 11 yields one entry, 2, and one warning for 11.
                    scriptCapabilityValues.Add((DfuGetScriptCapabilities)value);
                }
                else
                {
                    // Unknown values are logged and dropped, not thrown, so a device reporting
                    // newer capabilities still gets a usable result. The invariant format keeps
                    // the number culture-independent.
                    logger.Warn(
                        FormattableString.Invariant($"PRINOZO must be updated to support DFU script capability bit {value}."));
                }
            }

            // Empty input gives an empty set, with no warnings.
            return scriptCapabilityValues;
        }
    }
}
