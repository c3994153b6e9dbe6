using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.HiPro.Wrapper.States;
using Nito.AsyncEx;
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.HiPro.Wrapper
{
    /// <summary>
    /// A wrapper for the Microtronix HI-PRO I2C bus programmer and HI-PRO Dll version 10.00.0000.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Unless specifically stated, this class is implemented thread-safe such that state machines do not receive &quot;out-of-turn&quot; calls.
    /// </para>
    /// <para>
    /// Also unless specifically stated, asynchronous methods are thread-agile.  They may run on the calling thread if the <see cref="HiProWrapper"/>
    ///  is already executing on the calling thread.  Most applications should use <c>ConfigureAwait(false)</c> on the returned task to avoid deadlocks
    ///  or to improve performance.
    /// </para>
    /// </remarks>
    public sealed class HiProWrapper : IHiProWrapper, IDisposable
    {
        #region State Constants

        /// <summary>
        /// The programmer type.  Should match the programmer type string in the global registry.
        /// </summary>
        public static ProgrammerType ProgrammerTypeName = ProgrammerType.HiPro;

        #endregion

        #region Static Fields

        #region Private

        /// <summary>
        /// The HiPro timing parameter used for high speed devices
        /// </summary>
        internal const int HighSpeedTimingParameter = 130;

        /// <summary>
        /// The maximum number of bytes in a single output bit stream block.
        /// </summary>
        internal const ushort MaxBlockLength = 400;

        /// <summary>
        /// The maximum number of bytes in a single read.
        /// </summary>
        internal const ushort MaxReadLength = 1500;

        /// <summary>
        /// The garbage collected shared communication queue used when one is not provided.
        /// </summary>
        private static readonly Lazy<ICommunicationQueue> LazyCommunicationQueue = new Lazy<ICommunicationQueue>(CreateCommunicationQueue);

        /// <summary>
        /// Guards the shared instance and its reference count; Dispose takes the same lock, so
        /// connecting and releasing the shared wrapper never interleave.
        /// </summary>
        private static readonly object HiProWrapperLock = new object();

        /// <summary>
        /// The shared, reference-counted wrapper handed out by ConnectPrivate when a unique
        /// instance is not forced; null until the first connect and again after its last release.
        /// </summary>
        private static HiProWrapper _hiProWrapper;

        #endregion

        #region Public

        /// <summary>
        /// The maximum number of bytes in a single write.
        /// </summary>
        public const ushort MaxWriteLength = 1500;

        /// <summary>
        /// The default I2C address.
        /// </summary>
        public const byte DefaultI2cAddress = 64;

        #endregion

        #endregion

        #region Fields

        #region Private

        /// <summary>
        /// Captured once from the first caller that falls back to the shared queue, because the
        /// lazy queue factory takes no arguments and reads the logger from here.
        /// </summary>
        private static ICategorizedLogger _communicationQueueLogger;

        /// <summary>
        /// Set only after the queued logout has finished or failed, under the shared lock; later
        /// calls on this instance then throw ObjectDisposedException.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Holds the caller's request only; the public property also requires SupportsHighSpeed,
        /// which is set from the device type at login.
        /// </summary>
        private bool _allowHighSpeed;

        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// When null, every call runs on the lazily created shared queue, so all wrappers in the
        /// process are serialized against one another.
        /// </summary>
        private readonly ICommunicationQueue _communicationQueueOverride;

        #endregion

        #endregion

        #region Properties

        #region Static

        /// <summary>
        /// Gets the communication queue.
        /// </summary>
        /// <value>The communication queue.</value>
        private static ICommunicationQueue GetCommunicationQueue(ICommunicationQueue communicationQueueOverride, ICategorizedLogger logger)
        {
            // An override is returned as is; the constructor has already required it to be
            // started.
            if (communicationQueueOverride != null)
            {
                return communicationQueueOverride;
            }

            // Only the first non-null logger is kept; later loggers never replace it, so the
            // shared queue logs through whichever caller reached this point first.
            Interlocked.CompareExchange(ref _communicationQueueLogger, logger, null);

            // The lazy value is built at most once, so the captured logger must be stored before
            // this line.
            return LazyCommunicationQueue.Value;
        }

        #endregion

        #region Instance

        /// <summary>
        /// Gets the communication queue.
        /// </summary>
        /// <value>The communication queue.</value>
        private ICommunicationQueue CommunicationQueue => GetCommunicationQueue(_communicationQueueOverride, _logger);

        /// <summary>
        /// Gets or sets the device API wrapper.
        /// </summary>
        /// <value>The device API wrapper.</value>
        internal IHiProApi HiProApi { get; set; }

        /// <summary>
        /// Gets or sets the state of the <see cref="HiProWrapper"/>.
        /// </summary>
        /// <value>The state of the <see cref="HiProWrapper"/>.</value>
        internal HiProWrapperState State { get; set; }

        /// <summary>
        /// Gets or sets the active channel.
        /// </summary>
        /// <value>The active channel.</value>
        internal Side ActiveChannel { get; set; }

        /// <summary>
        /// Provides a unique identifier for the programmer that controls the
        /// programmer is locked.
        /// </summary>
        internal int OwnerId { get; }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// The reference count
        /// </summary>
        private uint _referenceCount = 1;

        /// <summary>
        /// Prevents a default instance of the <see cref="HiProWrapper"/> class from being created.
        /// </summary>
        /// <param name="logger">The logger to use.</param>
        /// <param name="hiProApi">The device API to use.</param>
        /// <param name="communicationQueueOverride">The communication queue override.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="hiProApi"/> is <see langword="null"/>.
        /// or
        /// <paramref name="logger"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="InvalidOperationException">The provided communication queue must already be started.</exception>
        private HiProWrapper(ICategorizedLogger logger, IHiProApi hiProApi, ICommunicationQueue communicationQueueOverride = null, int ownerID = 1)
        {
            // On failure the finalizer is suppressed, so Dispose(false) never runs on an object
            // whose logger or state was never assigned.
            try
            {
                logger.ThrowIfNull(nameof(logger));

                hiProApi.ThrowIfNull(nameof(hiProApi));

                // The override is not started here, because the caller owns it; only the shared
                // queue is started by this class.
                if (communicationQueueOverride != null && !communicationQueueOverride.IsStarted)
                {
                    throw new InvalidOperationException("The provided communication queue must already be started.");
                }

                _logger = logger;
                HiProApi = hiProApi;
                _communicationQueueOverride = communicationQueueOverride;
                OwnerId = ownerID;
                // Every instance starts disconnected; CreateAndLogin moves it to the connected
                // state.
                State = new DisconnectedState(this);
            }
            catch (Exception)
            {
                GC.SuppressFinalize(this);
                throw;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether high speed support is supported/enabled.
        /// </summary>
        /// <value><see langword="true" /> if [supports high speed]; otherwise, <see langword="false" />.</value>
        public bool SupportsHighSpeed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to allow high speed mode.
        /// </summary>
        /// <value><see langword="true" /> if high speed mode is allowed; otherwise, <see langword="false" />.</value>
        public bool AllowHighSpeed
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2002:Do not lock on objects with weak identity", Justification = "Private lock object")]
            get { return _allowHighSpeed && SupportsHighSpeed; }
            set { _allowHighSpeed = value; }
        }

        /// <summary>
        /// Gets the version of the hardware.
        /// </summary>
        /// <exception cref="HiProException">An error occured using the physical board.</exception>
        public async Task<HiProVersion> GetVersionAsync()
        {
            ThrowIfDisposed();

            return await CommunicationQueue.RunTaskAsync(() => State.GetVersion()).ConfigureAwait(false);
        }

        /// <summary>
        /// Selects the active channel for the programmer.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <exception cref="HiProException">An error occured using the physical board.</exception>
        public async Task SelectChannelAsync(Side channel)
        {
            ThrowIfDisposed();

            await CommunicationQueue.RunTaskAsync(() => State.SelectChannel(channel)).ConfigureAwait(false);
        }

        /// <summary>
        /// Discovers whether any hardware (AID or HiPro) is attached.
        /// </summary>
        /// <param name="channel">The channel to select.</param>
        /// <exception cref="HiProException">An error occured using the physical board.</exception>
        public async Task<bool> IsDeviceAttachedAsync(Side channel)
        {
            ThrowIfDisposed();

            return await CommunicationQueue.RunTaskAsync(() => State.IsDeviceAttached(channel)).ConfigureAwait(false);
        }

        /// <summary>
        /// Initializes the hearing aid interface for the selected channel.
        /// </summary>
        /// <exception cref="HiProException">An error occured using the physical board.</exception>
        public async Task InitializeAsync()
        {
            ThrowIfDisposed();

            await CommunicationQueue.RunTaskAsync(() => State.Initialize()).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the specified data.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="i2cAddress">The I2C address.</param>
        /// <param name="allowLogging">Allow logging for this instance.</param>
        /// <returns>The data read from the hardware.</returns>
        /// <exception cref="InvalidOperationException">The <see cref="HiProWrapper"/> instance has not yet been initialized.</exception>
        /// <exception cref="HiProException">An error occured using the physical board.</exception>
        public async Task<byte[]> ReadAsync(int length, Side channel, byte i2cAddress = DefaultI2cAddress, bool allowLogging = true)
        {
            ThrowIfDisposed();

            // Reading and logging run as one queued task, so the logged data belongs to this read.
            return await CommunicationQueue.RunTaskAsync(() =>
                                                                {
                                                                    byte[] data = State.Read(length, channel, i2cAddress);
                                                                    if (allowLogging)
                                                                    {
                                                                        LoggingHelpers.DataFromAid(_logger, data, channel);
                                                                    }
                                                                    return data;
                                                                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <param name="i2cAddress">The I2C address.</param>
        /// <exception cref="InvalidOperationException">The <see cref="HiProWrapper"/> instance has not yet been initialized.</exception>
        /// <exception cref="HiProException">An error occured using the physical board.</exception>
        public async Task WriteAsync(byte[] data,
            Side channel,
            int offset = 0,
            int length = 0,
            byte i2cAddress = DefaultI2cAddress)
        {
            data.ThrowIfNull(nameof(data));

            ThrowIfDisposed();

            // A length of zero means the rest of the array, measured from the offset.
            if (length == 0)
            {
                length = data.Length - offset;
            }

            // Write and logging run as one queued task. The whole array is logged, not only the
            // written range.
            await CommunicationQueue.RunTaskAsync(() =>
            {
                State.Write(data, channel, offset, length, i2cAddress);
                LoggingHelpers.DataToAid(_logger, data, channel);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Enables or disables the battery voltage.
        /// </summary>
        /// <param name="enable">True to enable voltage, false to not.</param>
        public async Task EnableBatteryVoltageAsync(bool enable)
        {
            ThrowIfDisposed();

            await CommunicationQueue.RunTaskAsync(() => State.EnableBatteryVoltage(enable)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the use of the 50 mA pullup resistor to <see langword="true"/> or <see langword="false"/>.
        /// </summary>
        /// <param name="enabled"><see langword="true"/> to enable the 50 mA pullup resistor; otherwise <see langword="false"/>.</param>
        /// <returns><see langword="true"/> if the API call succeeds; otherwise, <see langword="false"/>.</returns>
        public async Task<bool> SetEnable50mAbatAsync(bool enabled)
        {
            ThrowIfDisposed();

            // This call goes straight to the device API and skips the state object, so it does not
            // log in first and returns false instead of throwing.
            return await CommunicationQueue.RunTaskAsync(() => HiProApi.SetEnable50mAbat(enabled)).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets output voltage on the programmer.
        /// </summary>
        /// <param name="millivolts">The output voltage in millivolts.</param>
        /// <remarks>
        /// Ranges from 3000 mv to -1000 mv.  Negative values may not be supported on all programmer models.
        /// </remarks>
        public async Task SetOutputVoltageAsync(int millivolts)
        {
            ThrowIfDisposed();

            await CommunicationQueue.RunTaskAsync(() =>
                                                                {
                                                                    // Maps -3000..3000 mV linearly onto 0..128 and
                                                                    // clamps to 0..255. For example, 0 mV gives 128,
                                                                    // 3000 mV gives 256 clamped to 255, and -1000 mV
                                                                    // gives (2 * 128 / 3), about 85.3, truncated to 85.
                                                                    byte code = (byte)Math.Min(255, Math.Max(0, ((millivolts / 1000.0) + 3.0) * 128.0 / 3.0));
                                                                    if (!HiProApi.SetOutputVoltage(code))
                                                                    {
                                                                        throw CreateHiProException("Could not set output voltage to " + millivolts + " millivolts");
                                                                    }
                                                                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Determines whether the hardware programmer is responding.
        /// </summary>
        /// <param name="logger">A logger to use.</param>
        /// <returns><see langword="true"/> if the programmer is responding; otherwise, <see langword="false"/>.</returns>
        public static async Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync(ICategorizedLogger logger,
            ICommunicationQueue communicationQueueOverride = null)
        {
            var communicationQueue = GetCommunicationQueue(communicationQueueOverride, logger);

            // The probe runs inside the queue, so its connect and its dispose cannot interleave
            // with other queued device calls.
            return await communicationQueue.RunTaskAsync(() => IsProgrammerRespondingPrivate(global::PRINOZO.FCP.Programmers.HiPro.Wrapper.HiProApi.Common, logger, false, communicationQueue)).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        Task<Tuple<bool, HiProVersion>> IHiProWrapper.IsProgrammerRespondingAsync() => IsProgrammerRespondingAsync(_logger, _communicationQueueOverride);

        /// <inheritdoc/>
        Task<Tuple<bool, HiProVersion>> IHiProWrapper.IsProgrammerRespondingAsync(ICategorizedLogger logger) => IsProgrammerRespondingAsync(logger, _communicationQueueOverride);

        /// <summary>
        /// Determines whether the hardware programmer is responding.
        /// </summary>
        /// <param name="hiProApi">The device interface wrapper.</param>
        /// <param name="logger">A logger to use.</param>
        /// <returns><see langword="true"/> if the programmer is responding; otherwise, <see langword="false"/>.</returns>
        internal static async Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync(IHiProApi hiProApi, ICategorizedLogger logger, bool forceUniqueInstance,
            ICommunicationQueue communicationQueueOverride = null)
        {
            var communicationQueue = GetCommunicationQueue(communicationQueueOverride, logger);

            return await communicationQueue.RunTaskAsync(() => IsProgrammerRespondingPrivate(hiProApi, logger, forceUniqueInstance, communicationQueue)).ConfigureAwait(false);
        }

        /// <summary>
        /// Determines whether the programmer is responding.
        /// </summary>
        /// <param name="hiProApi">The hi pro API.</param>
        /// <param name="logger">The logger to use.</param>
        /// <returns><see langword="true" /> if the programmer is responding; otherwise, <see langword="false" />.</returns>
        private static Tuple<bool, HiProVersion> IsProgrammerRespondingPrivate(IHiProApi hiProApi,
            ICategorizedLogger logger,
            bool forceUniqueInstance,
            ICommunicationQueue communicationQueueOverride = null)
        {
            try
            {
                // Disposing only lowers the count when the shared instance is already held, so a
                // probe never logs out an active connection.
                using (var wrapper = ConnectPrivate(logger, hiProApi, forceUniqueInstance, communicationQueueOverride))
                {
                    return Tuple.Create(true, wrapper.State.GetVersion());
                }
            }
            catch (HiProException)
            {
            }

            return Tuple.Create(false, (HiProVersion)null);
        }

        /// <summary>
        /// Connects to the hi-pro programmer and locks it.
        /// </summary>
        /// <param name="logger">A logger to use.</param>
        /// <returns>The hi-pro wrapper instance.</returns>
        /// <exception cref="HiProException">Could not connect to the programmer.</exception>
        public static async Task<IHiProWrapper> ConnectAsync(ICategorizedLogger logger,
            ICommunicationQueue communicationQueueOverride = null,
            int ownerId = 1)
        {
            // This overload hands the same queue to the new wrapper, so its later calls run on
            // the queue used to run the connect.
            return await GetCommunicationQueue(communicationQueueOverride, logger)
                .RunTaskAsync(() => ConnectPrivate(logger, global::PRINOZO.FCP.Programmers.HiPro.Wrapper.HiProApi.Common, false, communicationQueueOverride, ownerId))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Connects to the hi-pro programmer and locks it.
        /// </summary>
        /// <param name="logger">A logger to use.</param>
        /// <returns>The hi-pro wrapper instance.</returns>
        /// <exception cref="HiProException">Could not connect to the programmer.</exception>
        internal static async Task<HiProWrapper> ConnectAsync(ICategorizedLogger logger, IHiProApi hiProApi, bool forceUniqueInstance,
            ICommunicationQueue communicationQueueOverride = null, int ownerId = 1)
        {
            return await GetCommunicationQueue(communicationQueueOverride, logger)
                .RunTaskAsync(() => ConnectPrivate(logger, hiProApi, forceUniqueInstance, communicationQueueOverride, ownerId))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Connects to the hi-pro programmer and locks it.
        /// </summary>
        /// <param name="logger">A logger to use.</param>
        /// <returns>The hi-pro wrapper instance.</returns>
        /// <exception cref="HiProException">Could not connect to the programmer.</exception>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2002:Do not lock on objects with weak identity", Justification = "Private lock object")]
        private static HiProWrapper ConnectPrivate(ICategorizedLogger logger,
            IHiProApi hiProApi, 
            bool forceUniqueInstance,
            ICommunicationQueue communicationQueueOverride = null,
            int ownerId = 1)
        {
            // A forced unique instance bypasses the shared instance and its reference count, so
            // each one logs in and out on its own.
            if (forceUniqueInstance)
            {
                return CreateAndLogin(logger, hiProApi, ownerId, communicationQueueOverride);
            }

            lock (HiProWrapperLock)
            {
                // Reusing an instance adds one reference; each caller must Dispose once, and only
                // the last Dispose logs out.
                if (_hiProWrapper != null)
                {
                    _hiProWrapper._referenceCount++;
                    return _hiProWrapper;
                }

                // The shared instance is assigned only after login succeeds, so a failed login
                // leaves no instance behind.
                return _hiProWrapper = CreateAndLogin(logger, hiProApi, ownerId, communicationQueueOverride);
            }
        }

        private static HiProWrapper CreateAndLogin(ICategorizedLogger logger, IHiProApi hiProApi, int ownerId, ICommunicationQueue communicationQueueOverride)
        {
            var wrapper = new HiProWrapper(logger, hiProApi, communicationQueueOverride, ownerId);

            try
            {
                // Moves the state from disconnected to connected; on failure the wrapper is
                // disposed so its queued logout runs.
                wrapper.State.LockAndLogin();

                return wrapper;
            }
            catch
            {
                wrapper.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Initializes the <see cref="CommunicationQueue"/>.
        /// </summary>
        /// <returns>A <see cref="CommunicationQueue"/> instance.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Ownership is transferred to the return value.")]
        private static ICommunicationQueue CreateCommunicationQueue()
        {
            // Declared outside the try so the catch can dispose a queue whose Start failed.
            CommunicationQueue communicationQueue = null;

            try
            {
                communicationQueue = new CommunicationQueue(ProgrammerTypeName, _communicationQueueLogger);
                communicationQueue.Start();
                return communicationQueue;
            }
            catch
            {
                communicationQueue?.Dispose();
                throw;
            }
        }

        #endregion

        #region Finalizers

        /// <summary>
        /// Finalizes an instance of the <see cref="HiProWrapper"/> class.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2002:Do not lock on objects with weak identity", Justification = "Private lock object.")]
        ~HiProWrapper()
        {
            // The finalizer path still queues and waits for a logout, but does not touch the
            // shared instance count.
            Dispose(false);
        }

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Disconnects the hardware wrapper from the programmer.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Dispose must not throw.")]
        public void Dispose()
        {
            Dispose(true);

            // Suppressed after disposing, so a fully disposed instance is not finalized again.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private

        /// <summary>
        /// Disconnects the hardware wrapper from the programmer.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2002:Do not lock on objects with weak identity", Justification = "Private lock object")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Must not throw in the event it has been surpressed from the exception queue.")]
        private void Dispose(bool disposing)
        {
            // The shared lock is taken only inside the queued task, so no thread holds it while
            // waiting on the queue.
            var task = CommunicationQueue.RunTaskAsync(() =>
            {
                lock (HiProWrapperLock)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    // Only an explicit Dispose of the shared instance lowers its count; the instance
                    // stays registered until the count reaches zero.
                    if (disposing && this == _hiProWrapper)
                    {
                        if (_referenceCount > 1)
                        {
                            _referenceCount--;
                            return;
                        }

                        _hiProWrapper = null;
                    }

                    try
                    {
                        // A throwing logout skips the assignment, but the error is caught below
                        // and the instance is still marked disposed.
                        State?.UnlockAndLogout();
                        State = new DisposedState();
                    }
                    finally
                    {
                        _disposed = true;
                    }
                }
            });

            try
            {
                // Blocks until the logout task has run on the queue; Dispose must therefore
                // not be called from inside a queued task.
                task.AwaitSynchronously();
            }
            catch (Exception ex)
            {
                // Logged rather than thrown, because Dispose must not throw, including from
                // the finalizer.
                _logger.Warn("Error disconnecting from the HI-PRO programmer.", ex);
            }
        }

        /// <summary>
        /// Throws an <see cref="ObjectDisposedException"/> if <see cref="Dispose()"/> has already been called.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The instance is already disposed</exception>
        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(HiProWrapper));
            }
        }

        #region Wrapper Error Handling

        /// <summary>
        /// Creates the <see cref="HiProException" />.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>A <see cref="HiProException"/>.</returns>
        internal HiProException CreateHiProException(string format, params object[] args)
        {
            // The device error code is read after the message is formatted, so it reflects the
            // most recent failed API call.
            string message = string.Format(CultureInfo.InvariantCulture, format, args);
            int errorCode = GetErrorCode();
            string errorMessage = GetErrorMessage(errorCode);
            return new HiProException(message, errorCode, errorMessage);
        }

        /// <summary>
        /// Creates the hi pro exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <returns>A <see cref="HiProException"/> instance.</returns>
        internal HiProException CreateHiProException(FormattableString message, Exception innerException)
        {
            int errorCode = GetErrorCode();
            string errorMessage = GetErrorMessage(errorCode);
            return new HiProException(FormattableString.Invariant(message), errorCode, errorMessage, innerException);
        }

        /// <summary>
        /// Gets the error message from the provided error code.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>The error message.</returns>
        private string GetErrorMessage(int errorCode)
        {
            // The capacity of 256 is the buffer size passed to the API as its limit.
            var sb = new StringBuilder(256);

            // Any failure to look up the text gives "Unknown" rather than an exception, so
            // building the exception never fails here.
            if (!HiProApi.GetErrorStringEx(errorCode, sb, sb.Capacity))
            {
                return "Unknown";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the error code from last error.
        /// </summary>
        /// <returns>The error code.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types",
             Justification = "We have to return something.")]
        private int GetErrorCode()
        {
            try
            {
                // Returns -1 if the API throws, so exception creation never throws itself.
                return HiProApi.GetLastHiProError();
            }
            catch
            {
                return -1;
            }
        }

        #endregion

        #endregion

        #endregion Methods
    }
}
