/*
 * An empty interface that adds no members; code can only test for it by type.
 */
namespace PRINOZO.FCP.Protocols.SSI.Morse.Wireless.Commands
{
    public interface IGattGetEnabledPresetsCommand
    {
    }
}
