using PRINOZO.Common.ComponentFramework;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  /// <summary>
  /// This interface is no longer used and should be removed after the migration to Ssi.
  /// </summary>
  [HiddenCommand]
  public interface ICanExecuteSlaveCommand
  {
    /// <summary>
    /// Length of the buffer available for a formatted slave command.
    /// </summary>
    int SlaveCommandBufferLength { get; }

    /// <summary>
    /// When expectResponse is false the command is sent without waiting for a reply.
    /// </summary>
    void ExecuteSlaveCommand(byte[] formattedSlaveCommand, bool expectResponse = true);
    Task ExecuteSlaveCommandAsync(byte[] formattedSlaveCommand, bool expectResponse = true);
  }
}
