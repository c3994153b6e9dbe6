/*
 * A byte-backed enum whose only named value, None, equals zero.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public enum AccelerometerDataRate : byte
    {
        None,
    }
}
