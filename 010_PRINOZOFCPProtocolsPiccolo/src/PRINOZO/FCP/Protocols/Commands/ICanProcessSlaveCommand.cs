using PRINOZO.Common.ComponentFramework;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  /// <summary>
  /// This interface is no longer used and should be removed after the migration to Ssi.
  /// </summary>
  [HiddenCommand]
  public interface ICanProcessSlaveCommand
  {
    /// <summary>
    /// Length of the buffer available for a formatted slave command.
    /// </summary>
    int SlaveCommandBufferLength { get; }
    /// <summary>
    /// resultSize gives the number of bytes expected back in the result.
    /// </summary>
    byte[] ProcessSlaveCommand(byte[] formattedSlaveCommand, int resultSize);
    Task<byte[]> ProcessSlaveCommandAsync(byte[] formattedSlaveCommand, int resultSize);
  }
}
