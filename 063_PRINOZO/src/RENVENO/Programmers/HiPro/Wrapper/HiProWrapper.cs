/*
 * Gives callers asynchronous access to a HI-PRO programmer by running each hardware call as a task
 * on a communication queue. That queue is either a caller-supplied started queue or one shared
 * static queue built on first use. Most public operations check for disposal, queue a delegate and
 * forward it to the current HiProWrapperState. The state objects make the API calls and replace
 * themselves as the wrapper's State as it moves from disconnected to connected and on to disposed.
 * Unless a unique instance is forced, connecting hands out one shared instance with a reference
 * count, and only the last Dispose logs out. Failed API calls become HiProException values
 * carrying the programmer's last error code and its text.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.RENVENO.Programmers.HiPro.Wrapper.States;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.RENVENO.Programmers.HiPro.Wrapper
{
    public sealed class HiProWrapper : IHiProWrapper, IDisposable
    {
        /// <summary>
        /// Built on first access through GetCommunicationQueue. Lazy&lt;T&gt;'s default mode runs
        /// CreateCommunicationQueue at most once across threads, and if it throws, the same
        /// exception is rethrown on every later access.
        /// </summary>
        private static readonly Lazy<ICommunicationQueue> LazyCommunicationQueue = new Lazy<ICommunicationQueue>(CreateCommunicationQueue);
        private static readonly object HiProWrapperLock = new object();
        /// <summary>
        /// The shared instance handed out by ConnectPrivate when a unique instance isn't forced. It
        /// is read and written only under HiProWrapperLock, and set back to null when its last
        /// reference is disposed.
        /// </summary>
        private static HiProWrapper _hiProWrapper = null;
        /// <summary>
        /// Logger for the shared queue. It holds the first non-null logger passed to
        /// GetCommunicationQueue, because CompareExchange only fills a null slot.
        /// </summary>
        private static ICategorizedLogger _communicationQueueLogger = null;
        /// <summary>
        /// Starts at 1 for the creator. ConnectPrivate adds one for each further hand-out of the
        /// shared instance, and Dispose(true) removes one, logging out only once it is down to 1.
        /// </summary>
        private uint _referenceCount = 1;
        public static ProgrammerType ProgrammerTypeName = ProgrammerType.HiPro;
        private bool _disposed = false;
        /// <summary>
        /// Holds the request only; the AllowHighSpeed getter also requires SupportsHighSpeed, so on
        /// a programmer without high-speed support setting it has no effect.
        /// </summary>
        private bool _allowHighSpeed = false;
        private readonly ICategorizedLogger _logger;
        private readonly ICommunicationQueue _communicationQueueOverride;

        /// <summary>
        /// Timing value that ConnectedState passes to SetHighSpeedTimingSpec.
        /// </summary>
        internal const int HighSpeedTimingParameter = 130;
        /// <summary>
        /// Largest chunk, in bytes, sent in one SetOutputBitStream call; SetOutputData splits
        /// longer data into chunks of this size.
        /// </summary>
        internal const ushort MaxBlockLength = 400;
        /// <summary>
        /// Upper limit, in bytes, on the total length SetOutputData accepts.
        /// </summary>
        internal const ushort MaxReadLength = 1500;
        public const ushort MaxWriteLength = 1500;
        public const byte DefaultI2cAddress = 0x40;

        #region Constructors

        /// <summary>
        /// Instances come only from CreateAndLogin. An override queue must already be started
        /// because this class never starts it, whereas the shared queue is started when it is
        /// created.
        /// </summary>
        private HiProWrapper(ICategorizedLogger logger, IHiProApi hiProApi, ICommunicationQueue communicationQueueOverride = null, int ownerID = 1)
        {
            try
            {
                logger.ThrowIfNull(nameof(logger));
                hiProApi.ThrowIfNull(nameof(hiProApi));
                if(communicationQueueOverride != null && !communicationQueueOverride.IsStarted)
                    throw new InvalidOperationException("The provided communication queue must already be started.");

                _logger = logger;
                HiProApi = hiProApi;

                _communicationQueueOverride = communicationQueueOverride;
                OwnerId = ownerID;

                // Every wrapper begins disconnected; CreateAndLogin then calls LockAndLogin on
                // this state to acquire the port and log in.
                State = new DisconnectedState(this);
            }
            catch(Exception)
            {
                // An object whose constructor throws is still finalized, and the finalizer would
                // run Dispose(false) on a half-built wrapper, so finalization is cancelled before
                // rethrowing.
                GC.SuppressFinalize(this);
                throw;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Resolved on each access, so a wrapper without an override always uses the one shared
        /// static queue.
        /// </summary>
        private ICommunicationQueue CommunicationQueue => GetCommunicationQueue(_communicationQueueOverride, _logger);

        internal IHiProApi HiProApi { get; set; }

        internal HiProWrapperState State { get; set; }

        public bool SupportsHighSpeed { get; internal set; }

        public bool AllowHighSpeed {
            // True only when the caller allowed high speed and the login found that the programmer
            // supports it.
            get { return _allowHighSpeed && SupportsHighSpeed; }
            set { _allowHighSpeed = value; }
        }

        internal Side ActiveChannel { get; set; }

        internal int OwnerId { get; }

        #endregion

        #region Functions

        public async Task<HiProVersion> GetVersionAsync()
        {
            ThrowIfDisposed();
            return await CommunicationQueue.RunTaskAsync(() =>
            {
                return State.GetVersion();
            }).ConfigureAwait(false);
        }

        public Task<Tuple<bool,HiProVersion>> IsProgrammerRespondingAsync()
        {
            return IsProgrammerRespondingAsync(null as ICategorizedLogger);
        }

        public async Task SelectChannelAsync(Side channel)
        {
            ThrowIfDisposed();
            await CommunicationQueue.RunTaskAsync(() =>
            {
                State.SelectChannel(channel);
            }).ConfigureAwait(false);
        }

        public async Task<bool> IsDeviceAttachedAsync(Side channel)
        {
            ThrowIfDisposed();
            return await CommunicationQueue.RunTaskAsync(() =>
            {
                return State.IsDeviceAttached(channel);
            }).ConfigureAwait(false);
        }

        public async Task InitializeAsync()
        {
            ThrowIfDisposed();
            await CommunicationQueue.RunTaskAsync(() =>
            {
                State.Initialize();
            }).ConfigureAwait(false);
        }

        public async Task<byte[]> ReadAsync(int length, Side channel, byte i2cAddress = DefaultI2cAddress, bool allowLogging = true)
        {
            ThrowIfDisposed();
            return await CommunicationQueue.RunTaskAsync(() =>
            {
                var read = State.Read(length, channel, i2cAddress);
                // Passing false skips only the log of the received bytes; the read itself is
                // unchanged.
                if(allowLogging)
                    LoggingHelpers.DataFromAid(_logger, read, channel);
                return read;
            }).ConfigureAwait(false);
        }

        public async Task WriteAsync(byte[] data, Side channel, int offset = 0, int length = 0, byte i2cAddress = DefaultI2cAddress)
        {
            data.ThrowIfNull(nameof(data));
            ThrowIfDisposed();

            // A length of 0 means the rest of the array, counted from offset.
            if(length == 0)
                length = data.Length - offset;

            await CommunicationQueue.RunTaskAsync(() =>
            {
                State.Write(data, channel, offset, length, i2cAddress);
                LoggingHelpers.DataToAid(_logger, data, channel);
            }).ConfigureAwait(false);
        }

        public async Task EnableBatteryVoltageAsync(bool enable)
        {
            ThrowIfDisposed();

            await CommunicationQueue.RunTaskAsync(() =>
            {
                State.EnableBatteryVoltage(enable);
            }).ConfigureAwait(false);
        }

        public async Task<bool> SetEnable50mAbatAsync(bool enabled)
        {
            ThrowIfDisposed();
            // Calls the API directly instead of going through State, so no automatic login happens
            // here; the API's success flag is returned instead of an exception.
            return await CommunicationQueue.RunTaskAsync(() => HiProApi.SetEnable50mAbat(enabled)).ConfigureAwait(false);
        }

        public async Task SetOutputVoltageAsync(int millivolts)
        {
            ThrowIfDisposed();

            await CommunicationQueue.RunTaskAsync(() =>
            {
                // Maps millivolts to a byte as (mV/1000 + 3) * 128 / 3, clamped to 0..255 and then
                // truncated. 1300 mV gives 4.3 * 128 / 3 = 183.47, stored as 183. 0 mV gives 128,
                // 3000 mV gives 256 clamped to 255, and -3000 mV or below gives 0.
                byte value = (byte)Math.Min(0xff, Math.Max(0x00, (millivolts / 1000.0 + 3.0) * 128.0 / 3.0));
                if(!HiProApi.SetOutputVoltage(value))
                    throw CreateHiProException($"Could not set output voltage to {millivolts} millivolts");
            }).ConfigureAwait(false);
        }

        public Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync(ICategorizedLogger logger)
        {
            return IsProgrammerRespondingAsync(logger, null as ICommunicationQueue);
        }

        /// <summary>
        /// Works without an existing wrapper: it connects on the queue, reads the version and
        /// disposes again. With the shared instance already held by another caller, this only adds
        /// and then removes a reference.
        /// </summary>
        public static async Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync(ICategorizedLogger logger, ICommunicationQueue communicationQueueOverride = null)
        {
            var communicationQueue = GetCommunicationQueue(communicationQueueOverride, logger);
            return await communicationQueue.RunTaskAsync(() => IsProgrammerRespondingPrivate(Wrapper.HiProApi.Common, logger, false, communicationQueue)).ConfigureAwait(false);
        }

        internal static async Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync(IHiProApi hiProApi, ICategorizedLogger logger, bool forceUniqueInstance, ICommunicationQueue communicationQueueOverride = null)
        {
            var communicationQueue = GetCommunicationQueue(communicationQueueOverride, logger);
            return await communicationQueue.RunTaskAsync(() => IsProgrammerRespondingPrivate(hiProApi, logger, forceUniqueInstance, communicationQueue)).ConfigureAwait(false);
        }

        /// <summary>
        /// Only HiProException becomes (false, null); any other exception from connecting or
        /// reading the version propagates to the caller.
        /// </summary>
        private static Tuple<bool, HiProVersion> IsProgrammerRespondingPrivate(IHiProApi hiProApi, ICategorizedLogger logger, bool forceUniqueInstance, ICommunicationQueue communicationQueueOverride = null)
        {
            try
            {
                using(var hiProWrapper = ConnectPrivate(logger, hiProApi, forceUniqueInstance: forceUniqueInstance, communicationQueueOverride: communicationQueueOverride))
                {
                    return Tuple.Create(true, hiProWrapper.State.GetVersion());
                }
            }
            catch(HiProException)
            {
                return Tuple.Create(false, (HiProVersion)null);
            }
        }

        public static async Task<IHiProWrapper> ConnectAsync(ICategorizedLogger logger, ICommunicationQueue communicationQueueOverride = null, int ownerId = 1)
        {
            var communicationQueue = GetCommunicationQueue(communicationQueueOverride, logger);
            // Passes the same queue override, so the new wrapper's later calls run on the queue
            // that ran the connect.
            return await communicationQueue.RunTaskAsync(() => ConnectPrivate(logger, Wrapper.HiProApi.Common, false, communicationQueueOverride, ownerId)).ConfigureAwait(false);
        }

        internal static async Task<HiProWrapper> ConnectAsync(ICategorizedLogger logger, IHiProApi hiProApi, bool forceUniqueInstance, ICommunicationQueue communicationQueueOverride = null, int ownerId = 1)
        {
            var communicationQueue = GetCommunicationQueue(communicationQueueOverride, logger);
            return await communicationQueue.RunTaskAsync(() => ConnectPrivate(logger, hiProApi, forceUniqueInstance, communicationQueueOverride, ownerId)).ConfigureAwait(false);
        }

        /// <summary>
        /// Outside forceUniqueInstance, callers share one instance. If it exists, it is returned
        /// with its count raised, and the logger, API, queue override and ownerId passed in are
        /// ignored; only the first connect creates it and logs in.
        /// </summary>
        private static HiProWrapper ConnectPrivate(ICategorizedLogger logger, IHiProApi hiProApi, bool forceUniqueInstance, ICommunicationQueue communicationQueueOverride = null, int ownerId = 1)
        {
            // A forced unique instance is never stored in _hiProWrapper, so its Dispose logs out
            // at once whatever other connections exist.
            if(forceUniqueInstance)
                return CreateAndLogin(logger, hiProApi, ownerId, communicationQueueOverride);

            lock(HiProWrapperLock)
            {
                if(_hiProWrapper != null)
                {
                    _hiProWrapper._referenceCount++;
                    return _hiProWrapper;
                }

                // Assigned only after login succeeds; if CreateAndLogin throws, the slot stays
                // null and the next connect tries again.
                return _hiProWrapper = CreateAndLogin(logger, hiProApi, ownerId, communicationQueueOverride);
            }
        }

        private static HiProWrapper CreateAndLogin(ICategorizedLogger logger, IHiProApi hiProApi, int ownerId, ICommunicationQueue communicationQueueOverride)
        {
            var self = new HiProWrapper(logger, hiProApi, communicationQueueOverride, ownerId);
            try
            {
                // If locking or login fails, Dispose marks the wrapper disposed before the error
                // is rethrown. DisconnectedState has already undone its own steps, and its
                // UnlockAndLogout does nothing.
                self.State.LockAndLogin();
                return self;
            }
            catch
            {
                self.Dispose();
                throw;
            }
        }

        private static ICommunicationQueue GetCommunicationQueue(ICommunicationQueue communicationQueueOverride, ICategorizedLogger logger)
        {
            if(communicationQueueOverride != null)
                return communicationQueueOverride;

            // CreateCommunicationQueue reads _communicationQueueLogger, so the logger must be
            // recorded before LazyCommunicationQueue.Value triggers the first creation.
            Interlocked.CompareExchange(ref _communicationQueueLogger, logger, null);
            return LazyCommunicationQueue.Value;
        }

        private static ICommunicationQueue CreateCommunicationQueue()
        {
            CommunicationQueue communicationQueue = null;
            try
            {
                // Uses the logger stored by GetCommunicationQueue, which is null if no caller up
                // to now has passed one.
                communicationQueue = new CommunicationQueue(ProgrammerTypeName, _communicationQueueLogger);
                communicationQueue.Start();
                return communicationQueue;
            }
            catch
            {
                // A queue that was built but failed to start is disposed before the exception
                // leaves the Lazy factory.
                communicationQueue?.Dispose();
                throw;
            }
        }

        //ncrunch: no coverage start
        ~HiProWrapper()
        {
            // On the finalizer path disposing is false, so the shared-slot and reference-count
            // handling is skipped and the wrapper goes straight to logout.
            Dispose(false);
        }
        //ncrunch: no coverage end

        /// <summary>
        /// Run when you are done with this wrapper.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The whole method runs as one queued task under HiProWrapperLock, so the reference-count
        /// check and the clearing of the shared slot happen as one step alongside ConnectPrivate,
        /// and no thread holds the lock while waiting on the queue.
        /// </summary>
        private void Dispose(bool disposing)
        {
            var task = CommunicationQueue.RunTaskAsync(() =>
            {
                lock(HiProWrapperLock)
                {
                    if(this._disposed)
                        return;

                    // Only an explicit Dispose on the shared instance touches the count; while
                    // other holders remain, it just decrements and returns without logging out.
                    if(disposing && this == _hiProWrapper)
                    {
                        if(_referenceCount > 1)
                        {
                            _referenceCount--;
                            return;
                        }

                        _hiProWrapper = null;
                    }

                    try
                    {
                        // If UnlockAndLogout throws, the next line is skipped and State keeps its
                        // old value rather than becoming DisposedState.
                        this.State?.UnlockAndLogout();
                        this.State = new DisposedState();
                    }
                    finally
                    {
                        // A failed logout is only logged below; the instance is still marked disposed.
                        this._disposed = true;
                    }
                }
            });

            try
            {
                // Blocks the calling thread until the queued task finishes, so Dispose returns
                // only after logout has been attempted.
                task.AwaitSynchronously();
            }
            catch(Exception ex)
            {
                _logger.Warn("Error disconnecting from the HI-PRO programmer.", ex);
            }
        }

        private void ThrowIfDisposed()
        {
            if(this._disposed)
                throw new ObjectDisposedException(nameof(HiProWrapper));
        }

        public bool IsDisposed => this._disposed;

        #endregion

        #region Helpers

        internal HiProException CreateHiProException(string format, params object[] args)
        {
            // The message is formatted with the invariant culture, and the error code and its text
            // are read from the programmer when the exception is built.
            var message = string.Format(CultureInfo.InvariantCulture, format, args);
            var errorCode = GetErrorCode();
            var errorMessage = GetErrorMessage(errorCode);
            return new HiProException(message, errorCode, errorMessage);
        }

        internal HiProException CreateHiProException(FormattableString message, Exception innerException)
        {
            var errorCode = GetErrorCode();
            var errorMessage = GetErrorMessage(errorCode);
            return new HiProException(message.Invariant(), errorCode, errorMessage, innerException);
        }

        private string GetErrorMessage(int errorCode)
        {
            var errorMessage = new StringBuilder(256);
            // The buffer is created with capacity 256, and that capacity is what gets passed as
            // the size.
            if(!HiProApi.GetErrorStringEx(errorCode, errorMessage, errorMessage.Capacity))
                return "Unknown";
            return errorMessage.ToString();
        }

        private int GetErrorCode()
        {
            try
            {
                return HiProApi.GetLastHiProError();
            }
            catch
            {
                // A failing error query is reported as code -1 instead of throwing.
                return -1;
            }
        }

        #endregion
    }
}
