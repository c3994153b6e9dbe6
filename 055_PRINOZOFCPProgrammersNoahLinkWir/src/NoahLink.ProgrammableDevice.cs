/*
 * Describes a device found on one side of a NOAHlink Wired programmer and opens a connection to it
 * on demand through the supplied opener, which discovery passes in as the programmer's connection
 * map.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
  public class NoahLinkProgrammableDevice : IProgrammableDevice
  {
    private readonly ICanOpenWiredDeviceConnection _programmerConnection;

    public NoahLinkProgrammableDevice(Side channel, ICanOpenWiredDeviceConnection programmerConnection)
    {
      Side = channel;
      _programmerConnection = programmerConnection;
    }

    public IDeviceConnection Open() => OpenAsync().AwaitSynchronously();

    /// <summary>
    /// Completes synchronously; the opener creates a connection for this Side on every call.
    /// </summary>
    public Task<IDeviceConnection> OpenAsync() =>
      Task.FromResult((IDeviceConnection) _programmerConnection.OpenDeviceConnection(Side));

    #region IPhysicalDeviceConnection

    public Side Side { get; }

    public DeviceAddress DeviceAddress => WiredAddresses.GetWiredAddress(Side);

    public bool IsWireless => false;

    #endregion

    /// <summary>
    /// Wraps the opener's serial number in a new object on every access.
    /// </summary>
    public IHasSerialNumber ProgrammerId => new ProgrammerSerialNumber(_programmerConnection.SerialNumber);

    public override string ToString()
      => $"Device connected to {Side} of NOAHLink Wired {_programmerConnection.SerialNumber}";
  }
}
