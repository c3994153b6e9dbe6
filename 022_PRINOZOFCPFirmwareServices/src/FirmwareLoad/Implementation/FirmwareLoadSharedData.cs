/*
 * Mutable state shared across a firmware load. It holds the device addresses, the programmable
 * device and programmer connection, the style and build strings, the parameter values to write,
 * and the active protocol and connection. Every member is a plain settable property with no
 * checks, so the nullable addresses and the radio flag may be null.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation
{
    public class FirmwareLoadSharedData : IFirmwareLoadSharedData
    {
        public DeviceAddress? MainDeviceAddress { get; set; }

        public DeviceAddress? RecoveryDeviceAddress { get; set; }

        public IProgrammableDevice ProgrammableDevice { get; set; }

        public IProgrammerConnection ProgrammerConnection { get; set; }

        public bool? MainRadioImageActive { get; set; }

        public string Style { get; set; }

        public string Build { get; set; }

        public DigitalInstrumentValues TargetParameterValuesToWrite { get; set; }

        public IProtocol ActiveProtocolInstance { get; set; }

        public IDeviceConnection ActiveConnection { get; set; }
    }
}
