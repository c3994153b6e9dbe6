/*
 * Exposes a single read-only flag saying whether the sine generator is active.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface ISineGeneratorActiveStatus
    {
        bool IsSineGeneratorActive { get; }
    }
}
