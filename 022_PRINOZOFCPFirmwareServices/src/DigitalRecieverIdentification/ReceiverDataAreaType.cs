/*
 * Lists the type codes of the tagged fields in a receiver's data area, with None as zero; each
 * value is set explicitly, so reordering members keeps every code unchanged.
 */
namespace PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification
{
    /// <summary>
    /// These are the tagged valued field types.
    /// </summary>
    public enum ReceiverDataAreaType : int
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
    }
}
