/*
 * Empty interface; it declares no members and only marks implementing types.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    public interface IWirelessGetRssiTestResultsCommand
    {
    }
}
