/*
 * Numbers the seventeen capability areas 0 through 16 with no gaps. The numbering differs from
 * PiccoloEventGroupId (System is 5 here and 4 there), so one cannot be cast into the other.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Capabilities
{
    public enum CapabilityType
    {
        Supervisor = 0,
        RealTime = 1,
        ApplicationFileSystem = 2,
        LogicalParameterInterface = 3,
        Device = 4,
        System = 5,
        Audio = 6,
        RadioFrequency = 7,
        UserInterface = 8,
        InertialMeasurementUnit = 9,
        NearFieldMagneticInduction = 10,
        Receiver = 11,
        Debug = 12,
        EmergencyManagement = 13,
        EventNotificationService = 14,
        DeviceFirmwareUpgrade = 15,
        Multimodal = 16
    }
}
