/*
 * Reads a given number of bytes from a pointer, synchronously or asynchronously.
 */
using PRINOZO.Common.ComponentFramework;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  [HiddenCommand]
  public interface IRawReadCommand
  {
    /// <summary>
    /// length is a ushort, so one call reads at most 65535 bytes.
    /// </summary>
    byte[] ReadFromPointer(ushort length);
    Task<byte[]> ReadFromPointerAsync(ushort length);
  }
}
