/*
 * Gives the number of bytes an item occupies when serialised.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    public interface IHasDataLength
    {
        int DataLength { get; }
    }
}
