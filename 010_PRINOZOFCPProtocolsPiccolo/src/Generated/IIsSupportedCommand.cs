/*
 * Exposes one read-only flag that every command interface below inherits to report support.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IIsSupportedCommand
    {
        bool IsSupported { get; }
    }
}
