/*
 * Tells control, data and final data parcels apart by the codes 0 to 2.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DfuParcelTypes
    {
        ControlParcel = 0x00,
        DataParcel = 0x01,
        FinalDataParcel = 0x02,
    }
}
