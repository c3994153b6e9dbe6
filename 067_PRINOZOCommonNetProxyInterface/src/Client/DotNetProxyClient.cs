/*
 * Runs the client half of a named-pipe bridge to a separate helper process,
 * PRINOZO.App.NetProxy.exe, which is started on demand from the folder holding this assembly. Each
 * public getter takes the shared async lock and lets GetServerAndProxyStatus reuse the running
 * helper or start and connect a new one. The getter then creates and caches the requested proxy if
 * none is cached. All connection state lives in static fields behind one lazily built instance.
 * When the helper exits, the Exited handler clears that state under the same lock, so the next
 * getter starts a fresh helper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.Common.NetProxyInterface.NoahLinkWired.Client;
using PRINOZO.Common.NetProxyInterface.Speedport.Client;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using Nito.AsyncEx;

namespace PRINOZO.Common.NetProxyInterface.Client
{
    public class DotNetProxyClient : DotNetProxyClientBase, IDotNetProxy
    {
        public static IDotNetProxy Instance => ThreadSafe.LazyInit(ref _instance, () => new DotNetProxyClient());

        /// <summary>
        /// The private constructor, together with Instance, gives a single client, and
        /// CreateClientPipeStream is handed to the base constructor.
        /// </summary>
        private DotNetProxyClient()
            : base(CreateClientPipeStream)
        {

        }

        /// <summary>
        /// Serializes starting, reusing and tearing down the helper. The async getters take it with
        /// LockAsync, while the synchronous Exited handler and the Clear methods use Lock.
        /// </summary>
        private static readonly AsyncLock _serverLock = new AsyncLock();
        private static Stream _pipeClientStream;
        private static Stream _pipeClientStreamForEvents;
        private static DotNetProxyEventManager _eventManager;
        /// <summary>
        /// Holds -1 while no helper is known. GetServerAndProxyStatus treats any value above zero
        /// as a helper that may still be running, and the Exited handler ignores processes whose id
        /// no longer matches it.
        /// </summary>
        private static int _serverProcessId = -1;
        /// <summary>
        /// Reset after each successful start and set by the Exited handler, which lets
        /// CloseConnection wait for the helper to go away.
        /// </summary>
        private static readonly ManualResetEvent _exitingEvent = new ManualResetEvent(false);
        /// <summary>
        /// Replaced for every helper started, and its token goes to that helper's event manager.
        /// Cancelling it before the exit marks the exit as expected, so the Exited handler does not
        /// log it as unexpected.
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Builds an unconnected pipe to the local machine plus a callback that connects it with a
        /// 10000 ms timeout. The event pipe is read-only and the command pipe is bidirectional.
        /// </summary>
        private static (Stream stream, Func<Task> connectAsync) CreateClientPipeStream(string processId, string pipeName, bool forEvents)
        {
            var direction = forEvents ? PipeDirection.In : PipeDirection.InOut;
            var stream = new NamedPipeClientStream(".", pipeName, direction, PipeOptions.Asynchronous, TokenImpersonationLevel.Impersonation);
            return (stream,
                    () => stream.ConnectAsync(10000));
        }

        protected override Stream GetMainClientStream()
        {
            return _pipeClientStream;
        }

        protected override string GetServerProcessId()
        {
            // Returns "-1" when no helper is running.
            return _serverProcessId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns true when the cached proxy for the given type is missing, so the caller should
        /// create it. None and Dslio have no cached proxy and return false, and unknown values
        /// throw.
        /// </summary>
        private static bool IsProxyNull(ProxyType proxyType)
        {
            switch (proxyType)
            {
                case ProxyType.None:
                    return false;
                case ProxyType.Dslio:
                    return false;
                case ProxyType.Speedport:
                    return _speedPortProxy == null;
                case ProxyType.HiPro:
                    return _hiProProxy == null;
                case ProxyType.NoahlinkLeft:
                    return _noahLinkControllerProxyLeft == null;
                case ProxyType.NoahlinkRight:
                    return _noahLinkControllerProxyRight == null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(proxyType), proxyType, null);
            }
        }

        /// <summary>
        /// Every caller holds _serverLock, because this reads and replaces the shared static state.
        /// Returns (helper available, cached proxy for proxyType is null). Example: with helper
        /// 4321 still listed and _hiProProxy null, GetHiProAsync gets (true, true) and builds a
        /// proxy. If the helper has vanished, a new one is started and connected first. It returns
        /// false only when Process.Start yields no process; connect failures propagate as
        /// exceptions.
        /// </summary>
        private async Task<(bool, bool)> GetServerAndProxyStatus(ProxyType proxyType)
        {
            // Only a process whose id equals _serverProcessId counts as the current helper; other
            // processes with a matching name are ignored.
            var netProxyProcesses = Process.GetProcesses().Where(p => p.ProcessName.Contains("PRINOZO.App.NetProxy")).ToArray();
            if (_serverProcessId > 0 && netProxyProcesses.Length > 0)
            {
                if (netProxyProcesses.Any(p => p.Id == _serverProcessId))
                {
                    return (true, IsProxyNull(proxyType));
                }
            }

            // A helper that exited before its exit handler ran leaves its pipes, proxies and streams
            // behind; they are dropped here, since that handler then ignores the old helper.
            if (_serverProcessId > 0)
            {
                _pipeClientStream?.Dispose();
                _pipeClientStreamForEvents?.Dispose();
                _speedPortProxy = null;
                _noahLinkControllerProxyLeft = null;
                _noahLinkControllerProxyRight = null;
                _hiProProxy = null;
                _cancellationTokenSource?.Cancel();
                OnServerExited();
            }

            // A fresh token source for the helper about to start; the previous one was cancelled
            // above if a helper had been known.
            _cancellationTokenSource = new CancellationTokenSource();

            var executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The helper receives this client's process id as its only command-line argument.
            var arguments = $"{Process.GetCurrentProcess().Id}";
            var serverPath = Path.Combine(executingDir, "PRINOZO.App.NetProxy.exe");
            var process = Process.Start(new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Arguments = arguments,
                FileName = serverPath
            });
            // Process.Start can return null when no new process is started. Callers then return
            // their cached field, which is null here, or null outright.
            if (process == null)
            {
                return (false, IsProxyNull(proxyType));
            }
            _serverProcessId = process.Id;

            // EnableRaisingEvents is needed for Exited to fire. The id is stored first so that
            // ServerProcessOnExited recognizes this process as the current helper.
            process.EnableRaisingEvents = true;
            process.Exited += ServerProcessOnExited;

            var serverPath2 = process.Id.ToString(CultureInfo.InvariantCulture);

            // The pipe names embed the helper's id: id 4321 gives PRINOZO.App.NetProxy_4321 for
            // commands and PRINOZO.App.NetProxy_4321_Events for events.
            var clientStreams = CreateClientPipeStream(serverPath2, $"PRINOZO.App.NetProxy_{serverPath2}", false);
            // Stored before connecting so that the catch block can dispose it if the connect
            // fails.
            _pipeClientStream = clientStreams.stream;

            try
            {
                // The command pipe is connected before the event pipe is even created. Either
                // connect throws TimeoutException after 10 seconds if the helper has not opened
                // that pipe.
                await clientStreams.connectAsync().ConfigureAwait(false);

                var eventStreams = CreateClientPipeStream(serverPath2, $"PRINOZO.App.NetProxy_{serverPath2}_Events", true);
                _pipeClientStreamForEvents = eventStreams.stream;
                await eventStreams.connectAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Forgetting the id makes the next call start a new helper instead of reusing this
                // one. The exception is rethrown to the calling getter.
                _serverProcessId = -1;
                _pipeClientStream?.Dispose();
                _pipeClientStream = null;
                _pipeClientStreamForEvents?.Dispose();
                _pipeClientStreamForEvents = null;
                throw;
            }


            // The first command tells the helper the client's process id (4 bytes) and the current
            // log level (1 byte). SendAsync waits for the helper's status byte before the event
            // manager is set up.
            var proxyCommand = new ProxyCommand(ProxyCommandId.Initialize, null);
            proxyCommand.AddRange(BitConverter.GetBytes(Process.GetCurrentProcess().Id));
            proxyCommand.Add((byte)Logger.Common().GetLogLevel());
            await proxyCommand.SendAsync(_pipeClientStream).ConfigureAwait(false);

            // The NoahLink proxies are passed as getters rather than values, so the manager reads
            // whatever the fields hold at that moment, including proxies created or cleared later.
            // Log entries it hands over go to the common logger.
            _eventManager = new DotNetProxyEventManager(_pipeClientStreamForEvents,
                                                        () => _noahLinkControllerProxyLeft,
                                                        () => _noahLinkControllerProxyRight,
                                                        (logEntry) =>
                                                        {
                                                            Logger.Common().
                                                            LogMessage(logEntry.Category, logEntry.Severity, logEntry.Message);
                                                        },
                                                        _cancellationTokenSource.Token);
            // Reset only after a complete start, so a later CloseConnection waits for this
            // helper's exit rather than returning on an earlier signal.
            _exitingEvent.Reset();

            return (true, IsProxyNull(proxyType));
        }

        /// <summary>
        /// Runs when a helper process ends. It unsubscribes and ignores helpers that are no longer
        /// current. Otherwise it closes both pipes, drops every cached proxy and the event manager,
        /// signals _exitingEvent and cancels the token, all under the lock so no getter sees
        /// half-cleared state. OnServerExited runs after the lock is released.
        /// </summary>
        private void ServerProcessOnExited(object sender, EventArgs e)
        {
            using (_serverLock.Lock())
            {
                var process = (Process) sender;
                process.Exited -= ServerProcessOnExited;
                if (process.Id != _serverProcessId)
                {
                    return;
                }
                // A null or uncancelled token counts as unexpected; CloseConnection cancels first,
                // so a requested shutdown is not logged.
                if (_cancellationTokenSource?.IsCancellationRequested != true)
                {
                    Logger.Common().Info("DotNetProxy", "Proxy application exited unexpectedly.");
                }
                _serverProcessId = -1;

                // Errors from closing an already broken pipe are swallowed so that the rest of the
                // cleanup still runs.
                try
                {
                    _pipeClientStream?.Close();
                    _pipeClientStream?.Dispose();
                }
                catch (Exception)
                {
                    // ignore
                }

                _pipeClientStream = null;

                try
                {
                    _pipeClientStreamForEvents?.Close();
                    _pipeClientStreamForEvents?.Dispose();
                }
                catch (Exception)
                {
                    // ignore
                }

                _pipeClientStreamForEvents = null;
                _speedPortProxy = null;
                _noahLinkControllerProxyLeft = null;
                _noahLinkControllerProxyRight = null;
                _hiProProxy = null;
                _eventManager = null;
                // Releases a CloseConnection caller blocked in WaitOne.
                _exitingEvent.Set();
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = null;
            }

            OnServerExited();
        }

        /// <summary>
        /// Cached proxies, one per ProxyType that has one. Null means not yet created, cleared, or
        /// dropped after the helper exited.
        /// </summary>
        private static ISpeedportProxy _speedPortProxy;
        private static NoahLinkControllerProxy _noahLinkControllerProxyLeft;
        private static NoahLinkControllerProxy _noahLinkControllerProxyRight;
        private static IHiProWrapper _hiProProxy;

        /// <summary>
        /// Creates the Speedport proxy only when none is cached and the helper is available;
        /// otherwise it returns the cached one. It returns null if the helper could not be started
        /// and nothing is cached.
        /// </summary>
        public async Task<ISpeedportProxy> GetSpeedportAsync()
        {
            using (await _serverLock.LockAsync().ConfigureAwait(false))
            {
                var (serverStarted, proxyCreated) =
                    await GetServerAndProxyStatus(ProxyType.Speedport).ConfigureAwait(false);
                if (serverStarted && proxyCreated)
                {
                    _speedPortProxy = await CreateSpeedportProxyAsync().ConfigureAwait(false);
                }

                return _speedPortProxy;
            }
        }

        /// <summary>
        /// Returns an empty array when the helper cannot be started. The reply is one count byte,
        /// so at most 255 devices, then per device a name string, a serial number string and an
        /// Int32 product id, in that order. A count of 2 means six reads and two entries.
        /// </summary>
        public async Task<NoahLinkWiredProgrammerInfo[]> EnumerateNoahlinkWiredProgrammersAsync()
        {
            using (await _serverLock.LockAsync().ConfigureAwait(false))
            {
                var programmers = new List<NoahLinkWiredProgrammerInfo>();
                var (serverStarted, _) =
                    await GetServerAndProxyStatus(ProxyType.None).ConfigureAwait(false);
                if (serverStarted)
                {
                    var proxyCommand = new ProxyCommand(ProxyCommandId.NoahLinkWiredEnumerateDevices, null);
                    // The reply is read right after sending, still under the lock, so other locked
                    // callers cannot put their bytes on the shared pipe in between.
                    await proxyCommand.SendAsync(_pipeClientStream).ConfigureAwait(false);

                    var count = await _pipeClientStream.ReadSingleByteAsync(ProxyCommandId.NoahLinkWiredEnumerateDevices).ConfigureAwait(false);
                    for (byte i = 0; i < count; i++)
                    {
                        var name = await _pipeClientStream.ReadStringAsync(ProxyCommandId.NoahLinkWiredEnumerateDevices).ConfigureAwait(false);
                        var serialNumber = await _pipeClientStream.ReadStringAsync(ProxyCommandId.NoahLinkWiredEnumerateDevices).ConfigureAwait(false);
                        var productId = await _pipeClientStream.ReadInt32Async(ProxyCommandId.NoahLinkWiredEnumerateDevices).ConfigureAwait(false);
                        programmers.Add(new NoahLinkWiredProgrammerInfo(name, serialNumber, productId));
                    }
                }

                return programmers.ToArray();
            }
        }

        /// <summary>
        /// Left and right are separate cached proxies, both built by CreateNoahLinkWiredProxyAsync;
        /// this one fills _noahLinkControllerProxyLeft.
        /// </summary>
        public async Task<INoahLinkI2C2Controller> GetNoahLinkWiredLeftControllerAsync()
        {
            using (await _serverLock.LockAsync().ConfigureAwait(false))
            {
                var (serverStarted, proxyCreated) =
                    await GetServerAndProxyStatus(ProxyType.NoahlinkLeft).ConfigureAwait(false);
                if (serverStarted && proxyCreated)
                {
                    _noahLinkControllerProxyLeft = await CreateNoahLinkWiredProxyAsync().ConfigureAwait(false);
                }

                return _noahLinkControllerProxyLeft;
            }
        }

        /// <summary>
        /// Asks the helper to remove the left instance by its InstanceId and waits for the status
        /// byte, then forgets the cached proxy. The next GetNoahLinkWiredLeftControllerAsync call
        /// then creates a new proxy. Does nothing when none is cached, and if Send throws the field
        /// stays set.
        /// </summary>
        public void ClearNoahLinkWiredLeftController()
        {
            using (_serverLock.Lock())
            {
                if (_noahLinkControllerProxyLeft != null)
                {
                    var proxyCommand = new ProxyCommand(ProxyCommandId.RemoveNoahLinkWiredInstance,
                                                        _noahLinkControllerProxyLeft.InstanceId);
                    proxyCommand.Send(_pipeClientStream);

                    _noahLinkControllerProxyLeft = null;
                }
            }
        }

        public async Task<INoahLinkI2C2Controller> GetNoahLinkWiredRightControllerAsync()
        {
            using (await _serverLock.LockAsync().ConfigureAwait(false))
            {
                var (serverStarted, proxyCreated) =
                    await GetServerAndProxyStatus(ProxyType.NoahlinkRight).ConfigureAwait(false);
                if (serverStarted && proxyCreated)
                {
                    _noahLinkControllerProxyRight = await CreateNoahLinkWiredProxyAsync().ConfigureAwait(false);
                }

                return _noahLinkControllerProxyRight;
            }
        }

        /// <summary>
        /// Same as ClearNoahLinkWiredLeftController, for the right instance.
        /// </summary>
        public void ClearNoahLinkWiredRightController()
        {
            using (_serverLock.Lock())
            {
                if (_noahLinkControllerProxyRight != null)
                {
                    var proxyCommand = new ProxyCommand(ProxyCommandId.RemoveNoahLinkWiredInstance,
                                                        _noahLinkControllerProxyRight.InstanceId);
                    proxyCommand.Send(_pipeClientStream);

                    _noahLinkControllerProxyRight = null;
                }
            }
        }

        /// <summary>
        /// Caches nothing: each call with an available helper returns a newly created wrapper,
        /// otherwise null.
        /// </summary>
        public async Task<IDslioManagedWrapper> GetDslioWrapperAsync()
        {
            using (await _serverLock.LockAsync().ConfigureAwait(false))
            {
                var (serverStarted, _) = await GetServerAndProxyStatus(ProxyType.Dslio).ConfigureAwait(false);
                if (serverStarted)
                {
                    return await CreateDslioWrapperProxy().ConfigureAwait(false);
                }
                return null;
            }
        }

        public async Task<IHiProWrapper> GetHiProAsync()
        {
            using (await _serverLock.LockAsync().ConfigureAwait(false))
            {
                var (serverStarted, proxyCreated) = await GetServerAndProxyStatus(ProxyType.HiPro).ConfigureAwait(false);
                if (serverStarted && proxyCreated)
                {
                    _hiProProxy = await CreateHiProProxyAsync().ConfigureAwait(false);
                }

                return _hiProProxy;
            }
        }

        /// <summary>
        /// Sends Shutdown without reading a reply and without taking _serverLock. It cancels the
        /// token so the exit is not logged as unexpected, then blocks up to 5000 ms until the
        /// Exited handler sets _exitingEvent. If the handler has not run by then, it returns
        /// anyway.
        /// </summary>
        public void CloseConnection()
        {
            var proxyCommand = new ProxyCommand(ProxyCommandId.Shutdown, null);
            proxyCommand.SendWithoutResponse(_pipeClientStream);
            _cancellationTokenSource?.Cancel();
            _exitingEvent.WaitOne(5000);
        }

        /// <summary>
        /// True from a successful connect until the Exited handler or a failed start nulls the
        /// command pipe.
        /// </summary>
        public Boolean IsConnected => _pipeClientStream != null;
        private static DotNetProxyClient _instance;

        /// <summary>
        /// Selects which cached proxy IsProxyNull checks; None and Dslio have none.
        /// </summary>
        private enum ProxyType
        {
            None,
            Dslio,
            Speedport,
            HiPro,
            NoahlinkLeft,
            NoahlinkRight
        }
    }
}
