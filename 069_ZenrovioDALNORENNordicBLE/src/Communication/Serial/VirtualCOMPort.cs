using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial
{
    /// <summary>
    /// Provide communication interfaces to a nordic device using a virtual COM port.
    /// DisposeAsync() during an in-process ReadAsync will result in the backing port being closed.
    /// </summary>
    internal class VirtualCOMPort : IVirtualCOMPort
    {

        // the internal port object that manages the windows-level virtual COM port
        private SerialPort _virtualCOMPort;

        // set in a thread-safe manner by the IsOpen property
        private bool _isOpen;

        /// <summary>
        /// Completed while the port is open and reset when it closes; WaitForOpen awaits it, so
        /// every change to IsOpen has to go through the property setter to keep the two in step.
        /// </summary>
        protected AsyncManualResetEvent OpenEvent { get; set; }

        /// <summary>
        /// Serializes open, close and flush. Writes take _writeGuard instead, so a write can run
        /// while a flush holds this lock.
        /// </summary>
        private readonly AsyncLock _portGuard = new AsyncLock();
        private readonly AsyncLock _writeGuard = new AsyncLock();
        private readonly AsyncLock _readGuard = new AsyncLock();

        private readonly object _openLock = new object();
        private readonly object _configLock = new object();

        // Backing field of PortConfig.
        // set in a thread-safe manner using _configLock
        private ISerialPortConfig _lastConfig;

        /// <summary>
        /// Retrieve a copy of the current port configuration.
        /// Setting this will have no effect on the port settings used and will simply replace
        /// the internal copy of the port settings configuration. 
        /// </summary>
        public ISerialPortConfig PortConfig
        {
            get
            {
                lock (_configLock)
                {
                    return _lastConfig;
                }
            }
            protected set
            {
                lock (_configLock)
                {
                    _lastConfig = value;
                }
            }
        }

        private Stream PortStream
        {
            get
            {
                return _virtualCOMPort?.BaseStream;
            }
        }

        /// <summary>
        /// Set or retrieve whether the port is open or closed.
        /// </summary>
        /// <remarks>
        /// This field can also be set internally in Open() and Close().
        /// Setting the field is thread-safe.
        /// </remarks>
        public bool IsOpen
        {
            get
            {
                lock (_openLock)
                {
                    return _isOpen;
                }
            }
            protected set
            {
                lock (_openLock)
                {
                    _isOpen = value;
                    // ensure open and closed are reliable
                    if (value)
                    {
                        OpenEvent.Set();
                    }
                    else
                    {
                        OpenEvent.Reset();
                    }
                }
            }
        }

        public ILogger Log { get; protected set; }

        /// <summary>
        /// Construct a new object to control an open port.
        /// </summary>
        /// <param name="config">The Serial configuration used for port management. PortName cannot be null or empty.</param>
        public VirtualCOMPort(ISerialPortConfig config)
        {
            // A null config and an empty PortName both end up as ArgumentNullException naming
            // config.
            if (string.IsNullOrEmpty(config?.PortName))
            {
                throw new ArgumentNullException(nameof(config));
            }

            PortConfig = config;
            Name = config.PortName;

            OpenEvent = new AsyncManualResetEvent();
            Log = NordicBLEInstanceProvider.RequestLogInstanceFromProvider(nameof(VirtualCOMPort));
        }

        public string Name { get; }

        public Task CloseConnection()
        {
            return CloseConnection(CancellationToken.None);
        }

        public async Task CloseConnection(CancellationToken token)
        {
            using (await _portGuard.LockAsync(token).ConfigureAwait(false))
            {
                if (_virtualCOMPort?.IsOpen ?? false)
                {
                    _virtualCOMPort.Close();
                    IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Errors from the close and from disposal are swallowed, so disposing never throws even
        /// when the port is in a faulted state.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try
            {
                await CloseConnection().ConfigureAwait(false);
            }
            catch { }
            try
            {
                _virtualCOMPort?.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Open the port given the specified port configuration.
        /// Method quickly returns if the port is already open.
        /// Method may retry if port is already open, but blocked by other processes or previous instantiations,
        /// but not more than retryOpenLimit times.
        /// </summary>
        public Task OpenConnection(TimeSpan maxWait)
        {
            return OpenConnection(maxWait, CancellationToken.None);
        }

        public async Task OpenConnection(TimeSpan maxWait, CancellationToken token)
        {
            if (IsOpen)
            {
                return;
            }

            if (string.IsNullOrEmpty(Name))
            {
                throw new InvalidOperationException("PortConfig is not configured.");
            }

            // This takes the lock synchronously, so the calling thread blocks until a concurrent
            // close or flush releases it.
            using (_portGuard.Lock(token))
            {
                // if we were IsOpen == false, but the port object is already open,
                // just record it as open.
                if (_virtualCOMPort?.IsOpen ?? false)
                {
                    this.IsOpen = true;
                    return;
                }

                // when we've settled into running state (soft connected to windows, HA initialized) there will
                // always be a port object and we'll reuse that every subsequent connection instead of re-allocating
                if (_virtualCOMPort == null)
                {
                    // The baud rate is fixed at 1000000 whatever the config holds. The object is
                    // built once and reused on later opens, so config changes made after the first
                    // open do not reach the port.
                    _virtualCOMPort = new SerialPort(_lastConfig.PortName, 1000000,
                        _lastConfig.Parity, _lastConfig.DataBits, _lastConfig.StopBits)
                    {
                        ReadTimeout = _lastConfig.ReadTimeout,
                        RtsEnable = _lastConfig.UseRTSCTS,
                        DtrEnable = false,
                        Handshake = _lastConfig.UseRTSCTS ? Handshake.RequestToSend : Handshake.None,
                        WriteBufferSize = 4096 // must accomodate 2k images and overhead, larger than LL block size
                    };

                    // A newly constructed SerialPort is not open yet, so this check does not close
                    // an open handle held by another object.
                    if (_virtualCOMPort.IsOpen)
                    {
                        _virtualCOMPort.Close();
                    }
                }

                // This allows at least 10 attempts with a 50 ms delay after each failure, and
                // keeps retrying until maxWait has elapsed.
                int retryOpenLimit = 10;
                Stopwatch openTimer = Stopwatch.StartNew();
                // A separate flag is needed because await is used in the switch below and the
                // handlers only record which exception occurred. Any other exception leaves the
                // loop and goes to the caller.
                int caughtExceptionCase = 0; // avoid resharper suggestion to simplify switch, need to catch in separate statement than switch in case unauthorized is returned.
                do
                {
                    caughtExceptionCase = 0;
                    try
                    {
                        _virtualCOMPort.Open();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        caughtExceptionCase = 1;
                    }
                    catch (System.IO.IOException)
                    {
                        caughtExceptionCase = 2;
                    }
                    switch (caughtExceptionCase)
                    {
                        case 1: // unauthorized case
                            // Retry.
                            // (Common on initial connect right after a program update.
                            // Can be in use if sharing port with another communication vehicle).
                            Log.LogDebug($"Caught unauthorized access exception opening COM port {_lastConfig.PortName}, tries left: {retryOpenLimit}");
                            await Task.Delay(50, token).ConfigureAwait(false);
                            break;
                        case 2: // ioexception case, most likely tried to open before cable enumerated
                            Log.LogDebug($"Caught IO exception opening COM port {_lastConfig.PortName}, tries left: {retryOpenLimit}");
                            await Task.Delay(50, token).ConfigureAwait(false);
                            break;
                        default: // any other case, continue quietly.
                            break;
                    }
                } while ((--retryOpenLimit > 0 || openTimer.Elapsed < maxWait) && !_virtualCOMPort.IsOpen); // loop while not open and retries aren't exhausted

                // On failure the port object is dropped, so the next OpenConnection builds a new
                // SerialPort from the current _lastConfig.
                if (!_virtualCOMPort.IsOpen)
                {
#pragma warning disable CA1508 // Avoid dead conditional code
                    _virtualCOMPort?.Dispose();
#pragma warning restore CA1508 // Avoid dead conditional code
                    _virtualCOMPort = null;
                    throw new NordicBLEException($"Failed to open port {_lastConfig.PortName}");
                }

                // IsOpen is set before the discards, so waiters may resume while stale bytes are
                // still being cleared.
                this.IsOpen = true;
                _virtualCOMPort.DiscardInBuffer();
                _virtualCOMPort.DiscardOutBuffer();
            }
        }



        public Task WriteToBuffer(byte[] writeBuffer, int bytesToWrite, int startWriteIdx = 0)
        {
            return WriteToBuffer(writeBuffer, bytesToWrite, CancellationToken.None, startWriteIdx);
        }

        public async Task WriteToBuffer(byte[] writeBuffer, int bytesToWrite, CancellationToken token, int startWriteIdx = 0)
        {
            try
            {
                using (await _writeGuard.LockAsync(token).ConfigureAwait(false))
                {
                    await _virtualCOMPort.BaseStream.WriteAsync(writeBuffer, startWriteIdx, bytesToWrite, token).ConfigureAwait(false);
                }
            }
            finally
            {
                // Runs even when the write throws, so a port that was lost during the write is
                // recorded as closed and WaitForOpen blocks again.
                if (!(_virtualCOMPort?.IsOpen ?? false))
                {
                    IsOpen = false;
                }
            }
        }

        public Task FlushBuffers(params FlushBufferTarget[] targets)
        {
            return FlushBuffers(CancellationToken.None, targets);
        }

        public async Task FlushBuffers(CancellationToken token, params FlushBufferTarget[] targets)
        {

            if (!IsOpen)
            {
                throw new InvalidOperationException($"Port {Name ?? "null"} is closed.");
            }

            // With null or empty targets, or neither target named, the method does nothing and
            // does not touch the stream.
            bool flushWrite = targets?.Contains(FlushBufferTarget.WriteBuffer) ?? false;
            bool flushRead = targets?.Contains(FlushBufferTarget.ReadBuffer) ?? false;
            if (!flushRead && !flushWrite)
            {
                return;
            }

            try
            {
                // prevent cross flushes when something is writing/reading from another thread
                using (await _portGuard.LockAsync(token).ConfigureAwait(false))
                {
                    if (flushWrite)
                    {
                        await _virtualCOMPort.BaseStream.FlushAsync().ConfigureAwait(false);

                    }
                    if (flushRead)
                    {
                        // Flushing the read buffer discards any received input not yet read.
                        _virtualCOMPort.DiscardInBuffer();
                    }
                }
            }
            finally
            {
                if (!(_virtualCOMPort?.IsOpen ?? false))
                {
                    IsOpen = false;
                }
            }
        }

        public Task WaitForOpen(CancellationToken token)
        {
            return OpenEvent.WaitAsync(token);
        }


        public Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // Uses no read guard or port lock. If the port was never opened, PortStream is null
            // and this call throws.
            return PortStream.ReadAsync(buffer, offset, count, cancellationToken);
        }
    }
}
