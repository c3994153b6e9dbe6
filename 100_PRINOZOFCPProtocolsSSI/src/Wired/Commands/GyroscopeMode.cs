/*
 * A byte-backed enum that declares nothing, so values come only from byte casts.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public enum GyroscopeMode : byte
    {
    }
}
