/*
 * Named seed values for starting a CRC calculation, stored as int.
 */
namespace Zenrovio.DALNOREN.NordicBLE.Communication.Utilities
{
    public enum InitialCrcValue
    {
        Zeros = 0,
        NonZero1 = 65535,
        NonZero2 = 7439,
    }
}
