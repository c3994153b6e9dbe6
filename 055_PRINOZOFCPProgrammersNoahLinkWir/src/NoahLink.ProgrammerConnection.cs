/*
 * Manages one wired NOAHlink programmer that has a left and a right I2C channel controller. The
 * controllers are created at log-in, either in-process or through the .NET proxy client when
 * 32-bit dependencies run in a separate process. CreateAsync is the only way to build an instance:
 * it logs both channels in and builds the command set. Reads, writes, discovery, pings and
 * attachment checks all take the single AsyncLock, so traffic on either side never overlaps. The
 * blocking controller calls run on Task.Run while the lock is held. Events from the left
 * controller are re-raised with this object as sender.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Client;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.NoahLinkWired.Commands;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
  public class NoahLinkProgrammerConnection : ProgrammerConnection, ICanOpenWiredDeviceConnection,
    IRemoveFromWiredProgrammerConnectionMap, INoahLinkProgrammerConnection, INoahLinkEvents
  {
    private bool _disposed;
    private DependencyResolvingContainer _components;
    /// <summary>
    /// Nito AsyncLock is not reentrant, so code that already holds it must call the *Internal
    /// helpers rather than the public ReadAsync or WriteAsync, or it would wait on itself.
    /// </summary>
    private readonly AsyncLock _communicationLock = new AsyncLock();
    private readonly ICategorizedLogger _logger;
    private readonly string _serialNumber;
    private readonly IInternalWiredProgrammerConnectionMap _connectionMap;
    /// <summary>
    /// Both controllers are null until log-in and are set back to null on dispose; only the left
    /// one has its events wired.
    /// </summary>
    private INoahLinkI2C2Controller _leftChannelController;
    private INoahLinkI2C2Controller _rightChannelController;

    public event BatteryLowEventHandler BatteryLowEvent;
    public event NoahLinkChannelErrorEventHandler ChannelErrorEvent;
    public event PowerOffEventHandler PowerOffEvent;
    public event SystemErrorEventHandler SystemErrorEvent;

    public string Name { get; }

    public override ProgrammerType ProgrammerType => ProgrammerType.NoahlinkWired;

    public override string SerialNumber => _serialNumber;

    /// <summary>
    /// If OpenAsync or the serial-number logging throws, the half-opened object is disposed before
    /// the exception is rethrown, so callers never receive it.
    /// </summary>
    public static async Task<NoahLinkProgrammerConnection> CreateAsync(string name, string serialNumber,
      ICategorizedLogger logger)
    {
      var programmerConnection = new NoahLinkProgrammerConnection(name, serialNumber, logger);
      try
      {
        await programmerConnection.OpenAsync().ConfigureAwait(false);
        programmerConnection.LogSerialNumber(logger);
      }
      catch (Exception)
      {
        programmerConnection.Dispose();
        throw;
      }

      return programmerConnection;
    }

    private NoahLinkProgrammerConnection(string name, string serialNumber, ICategorizedLogger logger)
    {
      logger.ThrowIfNull(nameof(logger));

      Name = name;
      _serialNumber = serialNumber;
      _logger = logger;

      _connectionMap = new WiredProgrammerConnectionMap(this, _logger);
      // Starts with an empty container so that CreateCommandSet has something to return before
      // OpenAsync fills it.
      _components = new DependencyResolvingContainer(Enumerable.Empty<object>());
    }

    protected override DependencyResolvingContainer CreateCommandSet()
    {
      return _components;
    }

    /// <summary>
    /// Runs once, under the communication lock. It disposes the connection map, unhooks the left
    /// events and logs both controllers out; logout failures are only logged at Debug. It then
    /// releases proxy-side controllers when hosted out of process. Operations that reach the lock
    /// afterwards see _disposed: discovery gives an empty list or null, attachment checks and Ping
    /// give false, Read throws ObjectDisposedException, and Write returns without sending.
    /// </summary>
    protected override async void Dispose(bool disposing)
    {
      if (_disposed)
      {
        return;
      }
      if (disposing)
      {
        using (await _communicationLock.LockAsync().ConfigureAwait(false))
        {
          _connectionMap.Dispose();

          try
          {
            if (_leftChannelController != null)
            {
              _leftChannelController.PowerOffEvent -= ControllerOnPowerOffEvent;
              _leftChannelController.BatteryLowEvent -= ControllerOnBatteryLowEvent;
              _leftChannelController.ChannelErrorEvent -= ControllerOnChannelErrorEvent;
              _leftChannelController.SystemErrorEvent -= ControllerOnSystemErrorEvent;

              _leftChannelController.LogOut();
            }
          }
          catch (Exception e)
          {
            _logger.Debug("Error logging out of the left NOAHlink programmer.", e);
          }

          try
          {
            _rightChannelController?.LogOut();
          }
          catch (Exception e)
          {
            _logger.Debug("Error logging out of the right NOAHlink programmer.", e);
          }

          if (_leftChannelController != null)
          {
            if (ProgrammerHostSettings.Host32BitDependenciesInSeparateProcess)
            {
              DotNetProxyClient.Instance.ClearNoahLinkWiredLeftController();
            }

            _leftChannelController = null;
          }

          if (_rightChannelController != null)
          {
            if (ProgrammerHostSettings.Host32BitDependenciesInSeparateProcess)
            {
              DotNetProxyClient.Instance.ClearNoahLinkWiredRightController();
            }

            _rightChannelController = null;
          }

          // Set last, inside the lock, so an operation waiting on the lock finds the flag only
          // after the controllers are already cleared.
          _disposed = true;
        }
      }
    }

    /// <summary>
    /// Logs in first, because the command objects read the left controller's KernelVersion and keep
    /// the controller references. The container itself is built after the lock from log-in has been
    /// released.
    /// </summary>
    protected async Task OpenAsync()
    {
      ThrowIfDisposed();

      await LogInAsync().ConfigureAwait(false);

      // CreateCommandSet returns this field, so from here on it hands out these commands instead
      // of the empty container.
      _components = new DependencyResolvingContainer(new List<object>
        {
          new NoahLinkGetProgrammerFirmwareVersionCommand(_leftChannelController.KernelVersion),
          new NoahLinkGetProgrammerSerialNumberCommand(_serialNumber),
          new NoahLinkGetProgrammerNameCommand(Name),
          new NoahLinkGetMaxMessageSizeCommand(NoahLinkWiredConstants.I2CMaximumTransferSize),
          new NoahLinkPowerCycleAttachedDevicesCommand(_rightChannelController, _leftChannelController),
          new NoahLinkSetOutputVoltageCommand(_rightChannelController, _leftChannelController),
          new NoahLinkForceDeviceDiscoveryCommand(_connectionMap)
        },
        logger: _logger);

      ReinitializeCommandSet();
    }

    /// <summary>
    /// Holds the lock for the whole check, and a disposed connection yields an empty list. The
    /// settings, reporter and duration arguments are not used. Each side that reports an attached
    /// device yields one NoahLinkProgrammableDevice, which opens connections through the connection
    /// map.
    /// </summary>
    public override async Task<ICollection<IProgrammableDevice>> DiscoverDevicesAsync(
      IDeviceDiscoverySettings deviceDiscoverySettings = null, IProgress<IProgrammableDevice> deviceReporter = null,
      TimeSpan? discoveryDuration = null, CancellationToken cancellationToken = default(CancellationToken))
    {
      using (await _communicationLock.LockAsync(cancellationToken).ConfigureAwait(false))
      {
        return await Task.Run(() =>
        {
          var result = new List<IProgrammableDevice>();
          if (!_disposed)
          {
            if (_leftChannelController.IsDeviceAttached())
              result.Add(new NoahLinkProgrammableDevice(Side.Left, _connectionMap));
            if (_rightChannelController.IsDeviceAttached())
              result.Add(new NoahLinkProgrammableDevice(Side.Right, _connectionMap));
          }

          return result;
        }, cancellationToken).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Maps the wired address to a side and returns a device only if that side reports an attached
    /// device; otherwise, or when disposed, it returns null.
    /// </summary>
    public override async Task<IProgrammableDevice> DiscoverDeviceAsync(DeviceAddress deviceAddress,
      IDeviceDiscoverySettings deviceDiscoverySettings = null,
      CancellationToken cancellationToken = default(CancellationToken))
    {
      using (await _communicationLock.LockAsync(cancellationToken).ConfigureAwait(false))
      {
        return await Task.Run(() =>
        {
          if (!_disposed)
          {
            var side = deviceAddress.GetWiredSide();
            if (ControllerFor(side).IsDeviceAttached())
              return new NoahLinkProgrammableDevice(side, _connectionMap);
          }

          return null;
        }, cancellationToken).ConfigureAwait(false);
      }
    }

    public bool IsDeviceAttached(Side channel) => IsDeviceAttachedAsync(channel).AwaitSynchronously();

    #region ICanOpenWiredDeviceConnection

    public IWiredDeviceConnection OpenDeviceConnection(Side side)
    {
      return new NoahLinkDeviceConnection(side, this);
    }

    #endregion

    public void RemoveFromProgrammerConnectionMap(Side side)
    {
      _connectionMap.RemoveFromProgrammerConnectionMap(side);
    }

    /// <summary>
    /// Like disposal, a ProgrammerException from the controller is reported as "not attached"
    /// rather than thrown.
    /// </summary>
    public async Task<bool> IsDeviceAttachedAsync(Side channel)
    {
      using (await _communicationLock.LockAsync().ConfigureAwait(false))
      {
        if (_disposed)
        {
          return false;
        }

        try
        {
          return await Task.Run(() =>
          {
            var controllerFor = ControllerFor(channel);
            return controllerFor.IsDeviceAttached();
          }).ConfigureAwait(false);
        }
        catch (ProgrammerException)
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Writes the single command byte 0x05 and reads two bytes back within one lock hold, so no
    /// other traffic can fall between them. The answer is true when the first reply byte is
    /// non-zero. The Internal helpers are used because the lock is already taken.
    /// </summary>
    public async Task<bool> IsZenrovioAidAsync(Side side)
    {
      using (await _communicationLock.LockAsync().ConfigureAwait(false))
      {
        await WriteInternalAsync(side, new byte[] {0x05}, 64).ConfigureAwait(false);
        var readAsync = await ReadInternalAsync(side, 2, 64).ConfigureAwait(false);
        return readAsync[0] > 0;
      }
    }

    public override bool Ping()
    {
      return PingAsync().AwaitSynchronously();
    }

    public override async Task<bool> PingAsync()
    {
      using (await _communicationLock.LockAsync().ConfigureAwait(false))
      {
        if (_disposed)
        {
          return false;
        }

        // Only the left controller is pinged.
        return await Task.Run(() => _leftChannelController.PingNoahLink()).ConfigureAwait(false);
      }
    }

    public byte[] Read(Side channel, int byteCount, int i2cAddress, CancellationToken cancellationToken = default(CancellationToken))
    {
      return ReadAsync(channel, byteCount, i2cAddress, cancellationToken: cancellationToken).AwaitSynchronously();
    }

    public async Task<byte[]> ReadAsync(Side channel, int byteCount, int i2cAddress, bool allowLogging = true,
      CancellationToken cancellationToken = default(CancellationToken))
    {
      using (await _communicationLock.LockAsync().ConfigureAwait(false))
      {
        return await ReadInternalAsync(channel, byteCount, i2cAddress, allowLogging, cancellationToken).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Callers must hold the communication lock. The I2C address is set before every read because
    /// each side's controller is shared by all callers, so a previous caller may have left another
    /// address. Data is read from offset 0 into a fresh buffer of byteCount bytes. A false result
    /// becomes a ProgrammerException that names the channel.
    /// </summary>
    private async Task<byte[]> ReadInternalAsync(Side channel, int byteCount, int i2cAddress, bool allowLogging = true,
      CancellationToken cancellationToken = default(CancellationToken))
    {
      // Unlike WriteInternalAsync, a disposed connection throws here instead of returning quietly.
      ThrowIfDisposed();

      return await Task.Run(() =>
      {
        var controller = ControllerFor(channel);
        controller.SetI2CAddress(i2cAddress);

        var returnData = new byte[byteCount];
        if (!controller.Read(0, byteCount, returnData))
        {
          throw new ProgrammerException(
            string.Format(CultureInfo.InvariantCulture,
              "NOAHlink programmer error: Could not read from the {0} channel.", channel));
        }

        // allowLogging lets a caller keep the received bytes out of the log.
        if (allowLogging)
        {
          _logger.DataFromAid(returnData, channel);
        }
        return returnData;
      }, cancellationToken).ConfigureAwait(false);
    }

    public void Write(Side channel, byte[] data, int i2cAddress)
    {
      WriteAsync(channel, data, i2cAddress).AwaitSynchronously();
    }

    public async Task WriteAsync(Side channel, byte[] data, int i2cAddress)
    {
      using (await _communicationLock.LockAsync().ConfigureAwait(false))
      {
        await WriteInternalAsync(channel, data, i2cAddress).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Callers must hold the communication lock. If the connection is disposed, it returns without
    /// writing. Otherwise it sets the I2C address, writes the whole array from offset 0, throws
    /// ProgrammerException on failure and logs the sent bytes.
    /// </summary>
    private async Task WriteInternalAsync(Side channel, byte[] data, int i2cAddress)
    {
      if (_disposed)
      {
        return;
      }

      await Task.Run(() =>
      {
        var controller = ControllerFor(channel);
        controller.SetI2CAddress(i2cAddress);

        if (!controller.Write(0, data.Length, data))
        {
          throw new ProgrammerException(
            string.Format(CultureInfo.InvariantCulture,
              "NOAHlink programmer error: Could not write to the {0} channel.", channel));
        }

        _logger.DataToAid(data, channel);
      }).ConfigureAwait(false);
    }

    /// <summary>
    /// Left maps to the left controller and any other value that passes validation maps to the
    /// right one; before log-in both are null.
    /// </summary>
    private INoahLinkI2C2Controller ControllerFor(Side channel)
    {
      channel.ValidateArgument(nameof(channel));
      return channel == Side.Left ? _leftChannelController : _rightChannelController;
    }

    /// <summary>
    /// Runs controller set-up under the lock, so no I/O can start on half-initialised controllers.
    /// </summary>
    private async Task LogInAsync()
    {
      using (await _communicationLock.LockAsync().ConfigureAwait(false))
      {
        ThrowIfDisposed();
        await Task.Run(WhatEver).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Refuses a second log-in if either controller already exists. The right controller is created
    /// before either side logs in. Both LogIn calls share the same ref variables for kernel
    /// version, lockout firmware version and model number, and the method discards those values
    /// afterwards. Each channel is then initialised at address 64 and 400 kbps with the maximum
    /// transfer size.
    /// </summary>
    private async Task WhatEver()
    {
      int kernelVersion = 0, lockoutFirmwareVersion = 0;
      byte noahLinkModelNumber = 0;
      if (_leftChannelController != null || _rightChannelController != null)
      {
        throw new InvalidOperationException("At least one channel controller already initialized");
      }

      _leftChannelController = ProgrammerHostSettings.Host32BitDependenciesInSeparateProcess
        ? await DotNetProxyClient.Instance.GetNoahLinkWiredLeftControllerAsync().ConfigureAwait(false)
        : new NoahLinkI2C2Controller();

      // Subscribed before LogIn, so events the left controller raises during log-in are already
      // forwarded.
      _leftChannelController.PowerOffEvent += ControllerOnPowerOffEvent;
      _leftChannelController.BatteryLowEvent += ControllerOnBatteryLowEvent;
      _leftChannelController.ChannelErrorEvent += ControllerOnChannelErrorEvent;
      _leftChannelController.SystemErrorEvent += ControllerOnSystemErrorEvent;

      _rightChannelController = ProgrammerHostSettings.Host32BitDependenciesInSeparateProcess
        ? await DotNetProxyClient.Instance.GetNoahLinkWiredRightControllerAsync().ConfigureAwait(false)
        : new NoahLinkI2C2Controller();

      _leftChannelController.LogIn(NoahlinkWiredI2cSide.Left, true, false, ref kernelVersion,
        ref lockoutFirmwareVersion, ref noahLinkModelNumber);
      _leftChannelController.InitializeI2C(64, NoahLinkControllerI2CInterfaceSpeed.I2CInterfaceSpeed400Kbps,
        NoahLinkWiredConstants.I2CMaximumTransferSize);

      _rightChannelController.LogIn(NoahlinkWiredI2cSide.Right, false, true, ref kernelVersion,
        ref lockoutFirmwareVersion, ref noahLinkModelNumber);
      _rightChannelController.InitializeI2C(64, NoahLinkControllerI2CInterfaceSpeed.I2CInterfaceSpeed400Kbps,
        NoahLinkWiredConstants.I2CMaximumTransferSize);
    }

    /// <summary>
    /// Each handler re-raises with this connection as sender, so listeners see the programmer
    /// connection rather than the controller.
    /// </summary>
    private void ControllerOnSystemErrorEvent(object sender, NoahLinkSystemErrorEventArgs e)
    {
      SystemErrorEvent?.Invoke(this, e);
    }

    private void ControllerOnChannelErrorEvent(object sender, NoahLinkChannelErrorEventArgs e)
    {
      ChannelErrorEvent?.Invoke(this, e);
    }

    private void ControllerOnBatteryLowEvent(object sender, BatteryLowEventArgs e)
    {
      BatteryLowEvent?.Invoke(this, e);
    }

    private void ControllerOnPowerOffEvent(object sender, NoahLinkPowerOffEventArgs e)
    {
      PowerOffEvent?.Invoke(this, e);
    }

    private void ThrowIfDisposed()
    {
      if (_disposed)
      {
        throw new ObjectDisposedException("NoahLinkProgrammerConnection");
      }
    }

    /// <summary>
    /// Continuous discovery is not offered; DiscoverDevicesAsync gives a one-off snapshot instead.
    /// </summary>
    public override Task StartDiscoveringDevicesAsync(CancellationToken cancellationToken, IProgress<IProgrammableDevice> deviceReporter,
      IDeviceDiscoverySettings deviceDiscoverySettings = null)
    {
      throw new NotSupportedException();
    }
  }
}
