/*
 * Holds the mutable state passed to each IFirmwareLoadStep.ExecuteAsync call during a load: main
 * and recovery device addresses, programmer connection and device, radio image flag, style and
 * build, target parameter values, and the protocol and connection in use. Any step may set these
 * properties for later steps.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFirmwareLoadSharedData
    {
        DeviceAddress? MainDeviceAddress { get; set; }
        DeviceAddress? RecoveryDeviceAddress { get; set; }

        IProgrammableDevice ProgrammableDevice { get; set; }
        IProgrammerConnection ProgrammerConnection { get; set; }

        bool? MainRadioImageActive { get; set; }

        string Style { get; set; }
        string Build { get; set; }

        DigitalInstrumentValues TargetParameterValuesToWrite { get; set; }

        IProtocol ActiveProtocolInstance { get; set; }
        IDeviceConnection ActiveConnection { get; set; }
    }
}
