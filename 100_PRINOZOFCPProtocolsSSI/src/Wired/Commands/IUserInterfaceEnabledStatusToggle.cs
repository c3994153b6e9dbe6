/*
 * Redeclares IsUserInterfaceEnabled with a setter, hiding the read-only base property so the flag
 * can be written.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IUserInterfaceEnabledStatusToggle : IUserInterfaceEnabledStatus
    {
        new bool IsUserInterfaceEnabled { get; set; }
    }
}
