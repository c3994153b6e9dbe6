using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// This interface is no longer used and should be removed after the migration to Ssi.
  /// </summary>
  [HiddenCommand]
  public interface IWriteDataCommand : ICanEstimateCommandExecutionOverhead
  {
    /// <summary>
    /// Target offset is counted in words, not bytes; the buffer length is in bytes.
    /// </summary>
    void Write(byte[] buffer, MemoryIdentifier memory, int targetWordOffset);
    /// <summary>
    /// Same units as Write: word offset, byte buffer.
    /// </summary>
    Task WriteAsync(byte[] buffer, MemoryIdentifier memory, int targetWordOffset);
  }
}
