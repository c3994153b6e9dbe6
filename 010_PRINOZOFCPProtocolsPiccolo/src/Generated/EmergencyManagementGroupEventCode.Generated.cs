/*
 * Byte event codes where 0x00 is invalid and 0x03 is unnamed; from 0x04 each alert kind is
 * followed by its partner alert, apart from wakeup at 0x0A.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum EmergencyManagementGroupEventCode : byte
    {
        Invalid = 0x00,
        StatusChanged = 0x01,
        ControlsChanged = 0x02,
        FallAlert = 0x04,
        PartnerFallAlert = 0x05,
        ManualAlert = 0x06,
        PartnerManualAlert = 0x07,
        CancelAlert = 0x08,
        PartnerCancelAlert = 0x09,
        WakeupAlert = 0x0A,
        FallPlusAlert = 0x0B,
        PartnerFallPlusAlert = 0x0C,
    }
}
