using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Client;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.HiPro.Commands;
using PRINOZO.FCP.Programmers.HiPro.DetectionStrategy;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Programmers.HiPro
{
    /// <summary>
    /// Represents a HiPRO-PC programmer connection.
    /// </summary>
    public class HiProProgrammerConnection : ProgrammerConnection, ICanOpenWiredDeviceConnection, IHasSerialNumber, IRemoveFromWiredProgrammerConnectionMap
    {
        /// <summary>
        /// The container that manages the commands that can be performed by the HI-PRO
        /// </summary>
        private readonly DependencyResolvingContainer _components;
        
        /// <summary>
        /// Our optional logger instance.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Whether this instance has been disposed.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Retains a mapping of sides to resulting device connections.
        /// </summary>
        private readonly IInternalWiredProgrammerConnectionMap _connectionMap;

        internal IHiProWrapper HiPro { get; }

        /// <inherited/>
        public override ProgrammerType ProgrammerType => ProgrammerType.HiPro;


        /// <summary>
        /// Gets the hi pro version.
        /// </summary>
        /// <value>
        /// The hi pro version.
        /// </value>
        public HiProVersion HiProVersion { get; private set; }

        /// <inherited/>
        public override string SerialNumber => HiProVersion.SerialNumber;

        /// <summary>
        /// The sides represented in order of preference.
        /// </summary>
        internal readonly Side[] Channels = {
            Side.Right,
            Side.Left,
        };

        /// <summary>
        /// This was created to provide an internal entry point for testing,
        /// since creating the object via the constructor calls the wrapper.
        /// </summary>
        /// <param name="hiProWrapper"></param>
        /// <param name="logger"></param>
        /// <param name="hiProVersion"></param>
        internal HiProProgrammerConnection(IHiProWrapper hiProWrapper, ICategorizedLogger logger, HiProVersion hiProVersion)
        {
            hiProWrapper.ThrowIfNull(nameof(hiProWrapper));
            logger.ThrowIfNull(nameof(logger));
            hiProVersion.ThrowIfNull(nameof(hiProVersion));

            HiPro = hiProWrapper;
            _logger = logger;
            HiProVersion = hiProVersion;

            // Establish the connection map
            _connectionMap = new WiredProgrammerConnectionMap(this, _logger);

            // These commands are registered for every HI-PRO. The power-cycle command is added
            // only when the wrapper reports high-speed support.
            var commands = new List<object>
            {
                new HiProGetProgrammerInfoCommand(HiPro),
                new HiProForceDeviceDiscoveryCommand(_connectionMap),
                new HiProSetOutputAmperageCommand(HiPro),
                new HiProSetOutputVoltageCommand(HiPro)
            };

            if (HiPro.SupportsHighSpeed)
            {
                commands.Add(new HiProPowerCycleAttachedDevicesCommand(HiPro));
            }
            
            _components = new DependencyResolvingContainer(commands, null, null, null, null, logger);
        }

        /// <inherited/>
        public override async Task<ICollection<IProgrammableDevice>> DiscoverDevicesAsync(IDeviceDiscoverySettings deviceDiscoverySettings = null, IProgress<IProgrammableDevice> deviceReporter = null, TimeSpan? discoveryDuration = null, CancellationToken cancellationToken = default)
        {
            // Both channel checks are started before any is awaited, so they run at the same time.
            var detectionTasks = Channels.Select(channel => Tuple.Create(channel, IsDeviceAttachedAsync(channel)))
                .ToArray();

            // wait for all the tasks to complete detecting (this is the part that takes time).
            await Task.WhenAll(detectionTasks.Select(task => task.Item2)).ConfigureAwait(false);

            // Reading Result is safe here because WhenAll above has already completed every task.
            return new List<IProgrammableDevice>(detectionTasks.Where(tuple => tuple.Item2.Result)
                .Select(tuple => new HiProProgrammableDevice(tuple.Item1, _connectionMap)));
        }

        /// <inherited/>
        public override Task StartDiscoveringDevicesAsync(CancellationToken cancellationToken, IProgress<IProgrammableDevice> deviceReporter, IDeviceDiscoverySettings deviceDiscoverySettings = null)
        {
            throw new NotSupportedException();
        }

        /// <inherited/>
        public override async Task<IProgrammableDevice> DiscoverDeviceAsync(DeviceAddress deviceAddress, IDeviceDiscoverySettings deviceDiscoverySettings = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var deviceSide = WiredAddresses.GetWiredSide(deviceAddress);

            if (deviceSide == Side.None)
            {
                throw new ArgumentOutOfRangeException(nameof(deviceAddress), "Only WiredAddresses.LeftChannel or WiredAddresses.RightChannel are allowed.");
            }

            // Returns null rather than throwing when nothing answers on a valid side.
            return await IsDeviceAttachedAsync(deviceSide).ConfigureAwait(false) ?
                new HiProProgrammableDevice(deviceSide, _connectionMap) :
                null;
        }

        /// <inherited/>
        public IWiredDeviceConnection OpenDeviceConnection(Side side)
        {
            // Each call builds a new connection; the map is not consulted here.
            var connection = new HiProDeviceConnection(this, side);
            // Probes the device on every open and sets the shared wrapper flag, so the last opened
            // side decides the speed for both channels.
            HiPro.AllowHighSpeed = connection.IsCapableOfHighSpeed();
            return connection;
        }

        /// <inherited/>
        public void RemoveFromProgrammerConnectionMap(Side side)
        {
            _connectionMap.RemoveFromProgrammerConnectionMap(side);
        }

        /// <summary>Checks if the <see cref="HiProProgrammableDevice"/> is physically attached, or not.</summary>
        /// <returns>
        ///     A <see cref="bool" /> value indicating whether this <see cref="HiProProgrammableDevice"/> is
        ///     connected or not.
        /// </returns>
        /// <param name="channel"></param>
        public bool IsDeviceAttached(Side channel)
        {
            return IsDeviceAttachedAsync(channel).AwaitSynchronously();
        }

        /// <inherited/>
        public async Task<bool> IsDeviceAttachedAsync(Side channel)
        {
            return await HiPro.IsDeviceAttachedAsync(channel).ConfigureAwait(false);
        }

        /// <summary>Checks if the HI-PRO is physically attached, or not.</summary>
        public override bool Ping()
        {
            return PingAsync().AwaitSynchronously();
        }

        /// <inherited/>
        public override async Task<bool> PingAsync()
        {
            var hiProData = await HiPro.IsProgrammerRespondingAsync(_logger).ConfigureAwait(false);
            // A responding unit with a different serial fails the ping, so a swapped programmer is
            // not mistaken for this one.
            return hiProData.Item1 && hiProData.Item2.SerialNumber == SerialNumber;
        }

        /// <inherited/>
        protected override DependencyResolvingContainer CreateCommandSet() => _components;

        /// <inherited/>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            // Set before releasing anything, so a second Dispose call returns early even if the
            // cleanup below throws.
            _disposed = true;

            if (disposing)
            {
                _connectionMap.Dispose();

                try
                {
                    // Errors during wrapper disposal are logged and swallowed so that Dispose
                    // never throws.
                    HiPro.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception thrown by HiProWrapper.Dispose.", ex);
                }
            }
        }

        /// <summary>
        /// Creates a new instance of a <see cref="HiProProgrammerConnection"/> with the given parameters.
        /// </summary>
        /// <param name="logger">an optional logger</param>
        /// <param name="hiProVersion">The HiPro version</param>
        /// <returns>the new instance</returns>
        internal static async Task<HiProProgrammerConnection> CreateAsync(ICategorizedLogger logger, HiProVersion hiProVersion)
        {
            IHiProWrapper hiProWrapper = null;

            try
            {
                // Out of process, the proxy hands back a wrapper and no InitializeAsync is called
                // here. In process, the wrapper is connected and initialized directly.
                if (ProgrammerHostSettings.Host32BitDependenciesInSeparateProcess)
                {
                    hiProWrapper = await DotNetProxyClient.Instance.GetHiProAsync().ConfigureAwait(false);
                }
                else
                {
                    hiProWrapper = await HiProWrapper.ConnectAsync(logger, null, 1).ConfigureAwait(false);
                    await hiProWrapper.InitializeAsync().ConfigureAwait(false);
                }

                var result = new HiProProgrammerConnection(hiProWrapper, logger, hiProVersion);
                result.LogSerialNumber(logger);

                return result;
            }
            catch (Exception)
            {
                // Releases a wrapper already obtained when initialization or construction fails,
                // then rethrows the original exception.
                hiProWrapper?.Dispose();
                throw;
            }
        }
    }
}
