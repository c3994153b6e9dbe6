/*
 * A byte-backed enum with a single named value, None, equal to zero.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public enum GyroscopeDataRate : byte
    {
        None,
    }
}
