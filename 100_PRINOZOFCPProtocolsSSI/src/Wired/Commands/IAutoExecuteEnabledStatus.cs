/*
 * Exposes a read-only IsAutoExecuteEnabled flag; changing it takes the derived toggle interface.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IAutoExecuteEnabledStatus
    {
        bool IsAutoExecuteEnabled { get; }
    }
}
