using PRINOZO.FCP.Programmers.Connection;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// An extension of the IWiredDeviceConnection that provides extra methods
  /// specific to communicating with target with ssi protocol.
  /// </summary>
  public interface IChecksumProtectedDeviceConnection : IWiredDeviceConnection
  {
    /// <summary>
    /// Receives a byte[].  Either a header or payload sub-frame. 
    /// The isHeaderRead parameter indicates which type of subframe to expect.
    /// </summary>
    /// <param name="byteCount">The number of byte to read</param>
    /// <param name="isHeaderRead">Whether the read is a header read</param>
    /// <param name="i2CAddress">Override the I2C address in the case that this should be
    /// differ from the assigned device address.</param>
    /// <param name="allowLogging">Allow traffic in this method to be logged</param>
    /// <param name="cancellationToken">The CancellationToken that can be used to cancel the request</param>
    /// <returns></returns>
    Task<byte[]> ReceiveAsync(int byteCount, bool isHeaderRead, int? i2CAddress = null, bool allowLogging = true, CancellationToken cancellationToken = default);
  }
}
