/*
 * Represents one side (left or right) of a wired NOAHlink programmer as a device link. Every send,
 * receive and attachment query is forwarded to the shared NoahLinkProgrammerConnection together
 * with this connection's fixed Side. Synchronous members block on their async counterparts, and an
 * I2C address left null falls back to 64.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
  public class NoahLinkDeviceConnection : HasWiredDeviceConnectionLifetime, IWiredDeviceConnection, IDeviceSendReceiveConnection, IConnectionMaximumMessageLengthTrait
  {
    private readonly NoahLinkProgrammerConnection _programmerConnection;

    /// <summary>
    /// currentTime lets callers fix ConnectionStartTime; when it is null, the start time is the UTC
    /// time of construction.
    /// </summary>
    public NoahLinkDeviceConnection(Side side, NoahLinkProgrammerConnection programmerConnection, DateTimeOffset? currentTime = null)
      : base(programmerConnection, side)
    {
      programmerConnection.ThrowIfNull(nameof(programmerConnection));

      ConnectionStartTime = currentTime ?? DateTimeOffset.UtcNow;
      Side = side;
      _programmerConnection = programmerConnection;
    }

    #region IDeviceConnection

    public bool IsConnected() => IsConnectedAsync().AwaitSynchronously();

    /// <summary>
    /// Reports false once this connection is disposed, without touching the programmer. Otherwise
    /// it asks the programmer whether a device is attached on this Side. The programmer itself
    /// yields false if it is disposed or the controller raises a ProgrammerException.
    /// </summary>
    public async Task<bool> IsConnectedAsync()
    {
      if (GetIsDisposed())
        return false;

      return _programmerConnection != null && await _programmerConnection.IsDeviceAttachedAsync(Side)
               .ConfigureAwait(false);
    }

    #endregion

    #region IPhysicalDeviceConnection

    public DateTimeOffset ConnectionStartTime { get; }

    public Side Side { get; }

    public bool IsWireless => false;

    public DeviceAddress DeviceAddress => WiredAddresses.GetWiredAddress(Side);

    #endregion

    #region IConnectionMaximumMessageLengthTrait

    /// <summary>
    /// Payload size is capped at the same I2C transfer size that both channels are initialised with
    /// at log-in.
    /// </summary>
    public uint MaximumMessageLengthBytes => NoahLinkWiredConstants.I2CMaximumTransferSize;

    #endregion

    #region IDeviceSendReceiveConnection

    public void Send(IEnumerable<byte> buffer, int? i2CAddress = null) => SendAsync(buffer, i2CAddress).AwaitSynchronously();

    public Task SendAsync(IEnumerable<byte> buffer, int? i2CAddress = null)
    {
      return _programmerConnection.WriteAsync(Side, buffer.AsArray(), i2CAddress ?? 64);
    }

    public byte[] Receive(int byteCount, int? i2CAddress = null) =>
      ReceiveAsync(byteCount, i2CAddress).AwaitSynchronously();

    public Task<byte[]> ReceiveAsync(int byteCount, int? i2CAddress = null, bool allowLogging = true,
      CancellationToken cancellationToken = default)
    {
      return _programmerConnection.ReadAsync(Side, byteCount, i2CAddress ?? 64, allowLogging,
        cancellationToken);
    }

    public Task<bool> IsZenrovioAidAsync()
    {
      return _programmerConnection.IsZenrovioAidAsync(Side);
    }

    #endregion

    public IHasSerialNumber ProgrammerId => _programmerConnection;
  }
}
