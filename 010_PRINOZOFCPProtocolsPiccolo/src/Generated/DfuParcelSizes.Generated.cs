/*
 * Codes each named parcel size as 0 to 4, each step doubling it from 16 to 256.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DfuParcelSizes
    {
        ParcelSize16 = 0x00,
        ParcelSize32 = 0x01,
        ParcelSize64 = 0x02,
        ParcelSize128 = 0x03,
        ParcelSize256 = 0x04,
    }
}
