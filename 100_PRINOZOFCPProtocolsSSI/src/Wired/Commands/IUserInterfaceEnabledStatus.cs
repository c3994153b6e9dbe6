/*
 * Exposes a single read-only flag saying whether the user interface is enabled.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IUserInterfaceEnabledStatus
    {
        bool IsUserInterfaceEnabled { get; }
    }
}
