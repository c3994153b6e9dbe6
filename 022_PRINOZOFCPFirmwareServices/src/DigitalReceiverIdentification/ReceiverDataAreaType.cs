/*
 * Identifies the kinds of fields in a receiver's data area. Every member has an explicit number,
 * so reordering members keeps their values, and None, being 0, is the default.
 */
namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;

public enum ReceiverDataAreaType
{
    None = 0,
    MatrixGain = 1,
    MatrixOutput = 2,
    ReceiverType = 3,
    SensorType = 4,
    SensorCapabilities = 5,
    TraceabilityData = 6,
    AdditionalTraceabilityData = 7,
    Side = 8,
    Manufacturer = 9,
    ManufacturingData = 10,
    CableSize = 11,
    Model = 12,
    ReceiverAssemblyData = 13,
    PowerLevel = 14,
    VentSize = 15,
    Sensitivity = 16,
    OclThreshold = 17,
    PowerLevelLabel = 18,
    ReceiverBaselineSensitivity = 19,
    MicrophoneBaselineSensitivity = 20,
    ReceiverSensitivityOffsets = 21,
    MicrophoneSensitivityOffsets = 22,
}
