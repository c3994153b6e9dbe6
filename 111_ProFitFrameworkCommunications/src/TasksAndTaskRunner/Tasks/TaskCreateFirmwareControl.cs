/*
 * Loads the firmware control for one side of the fitting and then reads a few device identifiers
 * from it. The side's protocol decides which factory is used: a Piccolo protocol takes the common
 * path, and any other protocol takes the SSI path with a metadata provider. The steps must run in
 * order. FirmwareControl has to exist before its digital parameter access component can be
 * fetched. That component then feeds both the direct parameter accessor and the reads of the
 * manufacturing parameters. Any identifier the device does not expose keeps its default value.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using ZenrovioWritableDataPath = ProFit.Framework.Components.ZenrovioWritableDataPath;
using ProFit.Framework.Communications.DirectParameterAccess;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskCreateFirmwareControl : CommunicationsTask
    {
        public TaskCreateFirmwareControl(Side side) : base(side) { }

        public IFirmwareControl FirmwareControl { get; private set; }

        public IParameterAccessor DirectParameterAccess { get; private set; }

        public string UniqueDeviceId { get; private set; }

        public string AidPairingId { get; private set; }

        /// <summary>
        /// Stays DeviceAddress.None unless the device exposes the BLE MAC address parameter.
        /// </summary>
        public DeviceAddress BluetoothMACAddress { get; private set; } = DeviceAddress.None;

        /// <summary>
        /// Null when the NFMI device id parameter is absent or its text is not valid hexadecimal.
        /// </summary>
        public int? NFMIInstrumentAddress { get; private set; }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var protocol = taskDataProvider.GetProtocol(Side);
            // This flag picks the factory below, and its negation is passed to the direct
            // parameter accessor.
            var isPiccolo = protocol is IPiccoloProtocol;

            // Cancelling this task does not stop the firmware control from loading once it has started.
            FirmwareControl = isPiccolo
                ? await FirmwareControlFactory.Common.CreateFirmwareControlAsync(protocol, CompiledParameterSerializerFactory.Common, false, FittingSessionType.PC,
                    LogicalParameterAccessFactory.Common, ZenrovioWritableDataPath.CommonInstance, TeldeLiaDataPath.CommonInstance).ConfigureAwait(false)
                : await FirmwareControlFactory.Common.CreateFirmwareControlForSsiAsync(protocol, new DefaultFirmwareMetadataProvider(TeldeLiaDataPath.CommonInstance),
                    CompiledParameterSerializerFactory.Common, false, FittingSessionType.PC, DigitalParameterAccessFactory.Common, ZenrovioWritableDataPath.CommonInstance).ConfigureAwait(false);
            IDigitalParameterAccess digitalParameterAccess = FirmwareControl.GetComponent<IDigitalParameterAccess>();
            // The second argument is true only for non-Piccolo (SSI) protocols.
            DirectParameterAccess = await ParameterAccessorFactory.CreateDirectParameterAccessorAsync(digitalParameterAccess, !isPiccolo).ConfigureAwait(false);
            // Runs last because it reads through the same component that was fetched above.
            SetInstrumentAddress(digitalParameterAccess);
        }

        private void SetInstrumentAddress(IDigitalParameterAccess digitalParameterAccess)
        {
            var combinedParameterId = new ParameterIdentifier(
                "DeviceManufacturing",
                "SerialNumber");

            var hrpaInstrumentAddressParameterId = new ParameterIdentifier(
                "DeviceManufacturing",
                "NfmiDeviceId");

            var macAddressParameterId = new ParameterIdentifier(
                "DeviceManufacturing",
                "BleRadioMacAddress");

            // Each of the three reads is guarded by Contains, so a missing parameter leaves its
            // property untouched. For example, the NFMI id text "1A2B" parses to 6699, while
            // "0x1A2B" fails because HexNumber accepts no prefix.
            if (digitalParameterAccess.Contains(hrpaInstrumentAddressParameterId))
            {
                string instrumentAddressHex = digitalParameterAccess.ReadValue<string>(hrpaInstrumentAddressParameterId);
                // The id is hexadecimal text, so it is parsed with NumberStyles.HexNumber in the
                // invariant culture; text that is not valid hex leaves the address null.
                if (int.TryParse(instrumentAddressHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int instrumentAddress))
                {
                    NFMIInstrumentAddress = instrumentAddress;
                }
                else
                {
                    NFMIInstrumentAddress = null;
                }
            }

            if (digitalParameterAccess.Contains(combinedParameterId))
            {
                // The pairing id is taken from the SerialNumber parameter.
                AidPairingId = digitalParameterAccess.ReadValue<string>(combinedParameterId);
            }

            if (digitalParameterAccess.Contains(macAddressParameterId))
            {
                // The MAC address is read as a byte list and wrapped in a DeviceAddress.
                var macAddress = digitalParameterAccess.ReadValue<List<byte>>(macAddressParameterId);
                BluetoothMACAddress = new DeviceAddress(macAddress);
            }
        }

        public override bool IsWriteTask => false;
    }
}
