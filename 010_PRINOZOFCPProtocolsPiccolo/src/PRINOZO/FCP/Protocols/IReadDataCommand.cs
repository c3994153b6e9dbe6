using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// This interface is no longer used and should be removed when  the ChipCommandTests are implemented.
  /// </summary>
  [HiddenCommand]
  public interface IReadDataCommand : ICanEstimateCommandExecutionOverhead
  {
    /// <summary>
    /// Source offset is counted in words while the length is counted in bytes; do not mix the two
    /// units.
    /// </summary>
    byte[] Read(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes);
    /// <summary>
    /// Same units as Read: offset in words, length in bytes.
    /// </summary>
    Task<byte[]> ReadAsync(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes);
  }
}
