/*
 * Numbers event groups from 0 to 17; ids 3 and 16 have no name, so a cast from either gives an
 * unnamed value.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum EnsEventGroupIds
    {
        Device = 0,
        AFS = 1,
        LPI = 2,
        System = 4,
        Audio = 5,
        UI = 6,
        RF = 7,
        NFMI = 8,
        IMU = 9,
        RIC = 10,
        Debug = 11,
        EmergencyManagement = 12,
        ENS = 13,
        DFU = 14,
        Multimodal = 15,
        SmartReminders = 17,
    }
}
