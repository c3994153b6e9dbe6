/*
 * Performs a device memory copy in two steps. It writes the prepared copy structure into Yram at a
 * control-memory offset, then sends the one-byte copy command as a slave command and waits for a
 * response. The offset comes from the supplied provider, fed with the firmware configuration
 * version. It is computed on the first copy and cached for the life of the instance. The three
 * [NeedsDependency] fields must be injected before ExecuteMemoryCopy is called.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    public class CopyMemoryExecutionStrategy : ICopyMemoryExecutionStrategy
    {
        public const byte CopyMemoryCommandCode = 0x0D;

        [NeedsDependency]
        private readonly IWriteDataCommand _writeCommand;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        [NeedsDependency]
        private readonly IFirmwareConfigurationCommand _firmwareConfigurationCommand;

        private readonly byte _copyMemoryCommandCode;
        private readonly Func<FirmwareConfigurationVersion, int> _controlMemoryOffsetProvider;

        /// <summary>
        /// Null means not yet computed. Once set, it is never cleared, so the provider runs at most
        /// once per instance.
        /// </summary>
        private int? _controlMemoryOffset;

        public CopyMemoryExecutionStrategy(Func<FirmwareConfigurationVersion, int> controlMemoryOffsetProvider,
            byte copyMemoryCommandCode = CopyMemoryCommandCode)
        {
            if (controlMemoryOffsetProvider == null)
            {
                throw new ArgumentNullException(nameof(controlMemoryOffsetProvider), "Value cannot be null");
            }

            _controlMemoryOffsetProvider = controlMemoryOffsetProvider;
            _copyMemoryCommandCode = copyMemoryCommandCode;
        }

        public virtual void ExecuteMemoryCopy(byte[] copyMemoryStructure)
        {
            if (copyMemoryStructure == null)
            {
                throw new ArgumentNullException(nameof(copyMemoryStructure), "Value cannot be null");
            }

            // forceRead: false lets the firmware configuration command return a previously read
            // version instead of querying the device again.
            if (_controlMemoryOffset == null)
            {
                _controlMemoryOffset =
                    _controlMemoryOffsetProvider(
                        _firmwareConfigurationCommand.GetFirmwareConfigurationVersion(forceRead: false));
            }

            // The structure is written before the command byte is sent, so it is already in device
            // memory when the copy is triggered.
            _writeCommand.Write(copyMemoryStructure, MemoryIdentifier.Yram, _controlMemoryOffset.Value);
            // A single-byte command, sent expecting a response.
            _connection.ExecuteSlaveCommand(new[] { _copyMemoryCommandCode }, expectResponse: true);
        }
    }
}
