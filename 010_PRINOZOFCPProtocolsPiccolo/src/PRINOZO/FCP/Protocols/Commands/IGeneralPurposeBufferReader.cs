/*
 * Reads byte ranges from the general purpose buffer, either synchronously or as a task.
 */
using PRINOZO.Common.ComponentFramework;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  [HiddenCommand]
  public interface IGeneralPurposeBufferReader
  {
    ushort GeneralPurposeBufferOffsetInBytes { get; }

    /// <summary>
    /// offsetInBytes is a ushort, so it is limited to 0 through 65535, while lengthInBytes is an
    /// int.
    /// </summary>
    byte[] ReadFromGeneralPurposeBuffer(ushort offsetInBytes, int lengthInBytes);
    Task<byte[]> ReadFromGeneralPurposeBufferAsync(ushort offsetInBytes, int lengthInBytes);
  }
}
