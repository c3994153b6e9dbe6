/*
 * Exposes a single read-only flag saying whether tone generation is active.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    public interface IToneGenerationActiveStatus
    {
        bool IsToneGenerationActive { get; }
    }
}
