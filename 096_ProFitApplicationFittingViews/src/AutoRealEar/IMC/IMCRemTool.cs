/*
 * Connects the fitting application to an external real-ear measurement module over the IMC2
 * interface and relays commands and callbacks between them. Launch asks the module to start and
 * then blocks until ServerReady arrives on the office-system thread with a server; a ServerReady
 * that comes after the timeout stops that server instead. Callbacks are moved to background tasks.
 * Heartbeats keep the connection status alive through a 10-second watchdog, while data and errors
 * restart a 500 ms idle countdown. When the countdown runs out, the collected errors are reduced
 * to the worst one, which is either handed to the running operation or raised. ExecuteCommand
 * wraps each CommandEx call, turning unexpected results into recorded errors and exceptions, and
 * the helpers below it build measurement conditions, output limits and aided-curve slot indices.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Himsa.IMC2.DataDefinitions;
using Himsa.IMC2.DataDefinitions.Extensions;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Noah4;
using ProFit.Resources.GlobalResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Task = System.Threading.Tasks.Task;
using IDormerexSide = PRINOZO.Common.ComponentFramework.Data.Side;
using IMCError = Himsa.IMC2.DataDefinitions.IMCError;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
    /// <summary>
    /// Several locks guard separate state here: _lockIMCServer covers the server reference, the
    /// launch signal and the disconnect timer; _lockIdle covers the idle timer and its two signals;
    /// _lockErrors covers the error bucket; LockOperationStateChanges is held while idle processing
    /// inspects the current operation. ServerReady takes _lockIdle inside _lockIMCServer, and
    /// ExtendIdleAndRecordActivity takes _lockErrors inside _lockIdle.
    /// </summary>
    internal class IMCRemTool : RemTool, IIMCClient
    {
        /// <summary>
        /// Module names that IsOfficiallySupported matches against IModule.Name.
        /// </summary>
        public const string OTOSuite = "OTOsuite";
        public const string Maestro = "Maestro";
        public const string AvantREM = "AvantREM";
        public const string MedRxStudio = "MedRx Studio";
        public const string AffinitySuite = "Affinity Suite";
        public const string OtoPad = "OtoPad";

        /// <summary>
        /// IsSimulated is true only for a module with this exact name, and this name is not in the
        /// IsOfficiallySupported list.
        /// </summary>
        public const string IMCClientComplianceTester = "IMC Client Compliance Tester Module";

        /// <summary>
        /// Uses plain string equality, so the match is exact and case-sensitive, and a name that
        /// differs only by case or by a trailing space returns false.
        /// </summary>
        public static bool IsOfficiallySupported(IModule module)
            => module.Name == AvantREM
            || module.Name == OTOSuite
            || module.Name == Maestro
            || module.Name == MedRxStudio
            || module.Name == AffinitySuite
            || module.Name == OtoPad;

        public enum StopMeasurementType
        {
            Wait = 0,
            NoWait,
            StopProbeTubeCalibration,
            StopInSituCalibration
        }

        /// <summary>
        /// Launch creates this event for each attempt, and ServerReady sets it. Null means no
        /// launch is waiting, and ServerReady treats that as a late callback.
        /// </summary>
        private ManualResetEvent _serverReadySignal;
        /// <summary>
        /// The values 0 to 20 stand for 21 third-octave bands. SetMaxSoundLevel casts each loop
        /// counter to this enum, so the members must stay contiguous from zero and each must have
        /// an entry in _thirdOctaveValues.
        /// </summary>
        private enum ThirdOctave : int
        {
            f100_Hz = 0, f125_Hz, f160_Hz,
            f200_Hz, f250_Hz, f315_Hz,
            f400_Hz, f500_Hz, f630_Hz,
            f800_Hz, f1000_Hz, f1250_Hz,
            f1600_Hz, f2000_Hz, f2500_Hz,
            f3150_Hz, f4000_Hz, f5000_Hz,
            f6300_Hz, f8000_Hz, f10000_Hz
        }
        /// <summary>
        /// Gives each band its nominal centre frequency in hertz, which becomes
        /// MeasurementPoint.Frequency in SetMaxSoundLevel.
        /// </summary>
        private Dictionary<ThirdOctave, int> _thirdOctaveValues = new Dictionary<ThirdOctave, int>()
            {
                { ThirdOctave.f100_Hz, 100 }, { ThirdOctave.f125_Hz, 125 }, { ThirdOctave.f160_Hz, 160 },
                { ThirdOctave.f200_Hz, 200 }, { ThirdOctave.f250_Hz, 250 }, { ThirdOctave.f315_Hz, 315 },
                { ThirdOctave.f400_Hz, 400 }, { ThirdOctave.f500_Hz, 500 }, { ThirdOctave.f630_Hz, 630 },
                { ThirdOctave.f800_Hz, 800 }, { ThirdOctave.f1000_Hz, 1000 }, { ThirdOctave.f1250_Hz, 1250 },
                { ThirdOctave.f1600_Hz, 1600 }, { ThirdOctave.f2000_Hz, 2000 }, { ThirdOctave.f2500_Hz, 2500 },
                { ThirdOctave.f3150_Hz, 3150 }, { ThirdOctave.f4000_Hz, 4000 }, { ThirdOctave.f5000_Hz, 5000 },
                { ThirdOctave.f6300_Hz, 6300 }, { ThirdOctave.f8000_Hz, 8000 }, { ThirdOctave.f10000_Hz, 10000 }
            };

        /// <summary>
        /// Shared by the launching thread, the office-system callbacks and the timer callbacks, so
        /// that none of them sees IMCServer or the launch signal half-updated.
        /// </summary>
        private object _lockIMCServer = new object();
        
        /// <summary>
        /// The longest time Launch waits for ServerReady before giving up (15 000 ms here); derived
        /// tools can override it.
        /// </summary>
        protected virtual int LaunchTimeoutInMilliseconds => 15000;


        /// <summary>
        /// Id, DisplayName and ModelName all return the module name unchanged.
        /// </summary>
        public override string Id => Module.Name;

        public override string DisplayName => Module.Name;

        public override string ModelName => Module.Name;

        public override bool IsSimulated => Module.Name == IMCClientComplianceTester;

        public override RemToolCalibrationCapability CalibrationCapability => RemToolCalibrationCapability.Calibration;


        /// <summary>
        /// Both ClearAllMeasurementCurves and StoreData return at once while this is false, which
        /// is the value in this class.
        /// </summary>
        internal virtual bool SupportsStoreData => false;

        public IMCRemTool(IModule module)
        {
            Module = module;
        }

        /// <summary>
        /// Releases the idle timer and both idle wait handles before base disposal. The disconnect
        /// timer is released in Disconnect instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _idleTimer?.Dispose();
            _idleTimer = null;
            _idleSignal?.Dispose();
            _idleSignal = null;
            _idleProcessingComplete?.Dispose();
            _idleProcessingComplete = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each operation object is constructed with this tool instance.
        /// </summary>
        protected override void OnInitializeOperations()
        {
            LaunchOperation = new IMCRemLaunchOperation(this);
            CalibrationOperation = new IMCRemCalibrationOperation(this);
            UnaidedOperation = new IMCRemUnaidedOperation(this);
            AidedOperation = new IMCRemAidedOperation(this);
        }

        /// <summary>
        /// The whole teardown runs under the server lock, so a concurrent heartbeat or watchdog
        /// callback sees either the old server or null. After IMCServer is null, SetConnected and
        /// OnDisconnectTimerInterval no longer change the status.
        /// </summary>
        public override void Disconnect()
        {
            lock (_lockIMCServer)
            {
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(Disconnect)}: Disconnecting");
                // Returns immediately; the server's Stop runs later on a task, so Disconnect does
                // not wait for it while holding the lock.
                StopServer(IMCServer);

                IMCServer = null;

                _disconnectTimer?.Dispose();
                _disconnectTimer = null;

                base.Disconnect();
            }
        }

        /// <summary>
        /// Runs Stop on a thread-pool task so that a caller holding _lockIMCServer is never blocked
        /// by the module. A null server is ignored, and any exception from Stop is logged and
        /// swallowed.
        /// </summary>
        private void StopServer(IIMCServerEx server)
        {
            if (server == null)
                return;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(StopServer)}: Stopping IMC server");
                    server.Stop();
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(StopServer)}: Stopped IMC server");
                }
                catch (Exception e)
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(StopServer)}: Exception thrown by {nameof(IMCServer)}.{nameof(IIMCServerEx.Stop)}: " + e.Message);
                }
            });
        }

        public IIMCServerEx IMCServer { get; private set; }

        public IModule Module { get; }

        /// <summary>
        /// Keyed by input level. Each pair holds an optional slot index per single side;
        /// DetermineAidedMeasurementIndices fills it and ClearAllMeasurementCurves empties it.
        /// </summary>
        protected readonly Dictionary<InputLevelCategory, IPair<int?>> AidedMeasurementIndices = new Dictionary<InputLevelCategory, IPair<int?>>();

        /// <summary>
        /// Creates a fresh ready event under the lock, asks the module to launch with this client,
        /// and waits up to LaunchTimeoutInMilliseconds. The outcome is then decided again under the
        /// same lock that ServerReady uses, so a callback racing with the timeout is handled
        /// consistently: true if the event was set, false otherwise.
        /// </summary>
        public bool Launch()
        {
            // The local copy lets finally dispose the event created here even after the field has
            // been nulled.
            ManualResetEvent signal = null;
            lock (_lockIMCServer)
            {
                signal = _serverReadySignal = new ManualResetEvent(false);
            }

            try
            {
                Module.LaunchIMCModule(this);
                // The result of this wait is ignored on purpose; the check under the lock below is
                // what decides the outcome.
                _serverReadySignal.WaitOne(LaunchTimeoutInMilliseconds);

                lock(_lockIMCServer)
                {
                    // WaitOne(0) only tests whether the event is set, without blocking.
                    if (_serverReadySignal.WaitOne(0))
                    {
                        if (IMCServer != null)
                        {
                            AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(Launch)}: Connected");

                            // Called without heartBeat, so the disconnect watchdog is not started
                            // yet; the first heartbeat starts it.
                            SetConnected();
                        }

                        return true;
                    }
                    else
                    {
                        // Regardless of the timeout result, clear out our signal
                        // so that when the server launches after the timeout we
                        // can bail out.
                        _serverReadySignal = null;
                        return false;
                    }
                }
            }
            finally
            {
                // In the rare event we bail out early due to some error,
                // make sure we clean up the ManualResetEvent.
                signal.Dispose();

                // With the field cleared, any later ServerReady takes the late-callback path and
                // stops the server it was given.
                _serverReadySignal = null;
            }
        }

        /// <summary>
        /// Reports Connected only while a server is set. With heartBeat true, it arms or re-arms a
        /// one-shot 10 000 ms watchdog, so each heartbeat pushes the deadline back. For example,
        /// heartbeats at 0 s and 4 s with none afterwards make the watchdog fire at 14 s.
        /// </summary>
        private void SetConnected(bool heartBeat = false)
        {
            lock (_lockIMCServer)
            {
                if (IMCServer != null)
                {
                    UpdateConnectionStatus(RemToolConnectionStatus.Connected);

                    if (heartBeat)
                    {
                        if (_disconnectTimer == null)
                            _disconnectTimer = new Timer(OnDisconnectTimerInterval, state: null, dueTime: 10000, period: Timeout.Infinite);
                        else
                            _disconnectTimer?.Change(10000, Timeout.Infinite);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread when no heartbeat arrived within 10 s. It only lowers the status
        /// to Unknown and keeps the server; the next heartbeat restores Connected through
        /// SetConnected.
        /// </summary>
        private void OnDisconnectTimerInterval(object state)
        {
            AutoRealEarHelper.LogMessage("IMCRemTool heartbeat timeout.");
            lock (_lockIMCServer)
            {
                if (IMCServer != null)
                {
                    UpdateConnectionStatus(RemToolConnectionStatus.Unknown);
                }
            }
        }

        /// <summary>
        /// OnData and OnIdle forward to this operation only while its state is Executing or
        /// Stopping.
        /// </summary>
        public IMCRemOperation CurrentOperation { get; set; }
        /// <summary>
        /// Accepts every ended status in this class; derived tools can narrow it.
        /// </summary>
        public virtual bool ValidateEndedStatus(IMCRemOperation operation, string toolStatus) => true;

        /// <summary>
        /// Every data packet restarts the idle countdown, even when no operation is running to
        /// receive it.
        /// </summary>
        protected virtual void OnData(DataReady data)
        {
            ExtendIdleAndRecordActivity();

            if (CurrentOperation is
#nullable enable
                IMCRemOperation curOp &&
#nullable disable
                (curOp.State == RemOperationState.Executing || curOp.State == RemOperationState.Stopping))
            {
                curOp.OnData(data);
            }
        }

        /// <summary>
        /// Errors are only collected here. They are reported once the tool has been quiet for the
        /// idle period.
        /// </summary>
        protected virtual void OnError(ErrorInfo error)
        {
            ExtendIdleAndRecordActivity(error);
        }

        /// <summary>
        /// Held by OnIdle while it reads the current operation's state and dispatches errors.
        /// </summary>
        public object LockOperationStateChanges { get; } = new object();

        private object _lockIdle = new object();
        private object _lockErrors = new object();
        /// <summary>
        /// One-shot heartbeat watchdog, created on the first heartbeat.
        /// </summary>
        private Timer _disconnectTimer;
        /// <summary>
        /// One-shot 500 ms idle countdown. OnIdle disposes it, and the next activity creates a new
        /// one.
        /// </summary>
        private Timer _idleTimer;
        /// <summary>
        /// Set once the idle countdown has run out and reset by any activity; ProcessErrors blocks
        /// on it.
        /// </summary>
        private ManualResetEvent _idleSignal;
        /// <summary>
        /// Set after OnIdle has finished dispatching errors and reset by any activity; WaitForIdle
        /// blocks on it.
        /// </summary>
        private ManualResetEvent _idleProcessingComplete;

        /// <summary>
        /// Errors recorded since the last ProcessErrors, in arrival order.
        /// </summary>
        private readonly List<RemToolError> _errorBucket = new List<RemToolError>();
        

        /// <summary>
        /// Adds the optional error, marks the tool busy, and (re)starts the 500 ms one-shot
        /// countdown. A burst of activity therefore delays idle handling until 500 ms after its
        /// last event: packets at 0, 300 and 700 ms lead to OnIdle at about 1200 ms.
        /// </summary>
        private void ExtendIdleAndRecordActivity(ErrorInfo? errorInfo = null)
        {
            lock (_lockIdle)
            {
                if (errorInfo.HasValue)
                {
                    lock (_lockErrors)
                    {
                        _errorBucket.Add(CreateRemToolError(errorInfo.Value));
                    }
                }

                // Resetting both signals makes ProcessErrors and WaitForIdle block until this
                // burst has gone quiet.
                _idleSignal.Reset();
                _idleProcessingComplete.Reset();

                if (_idleTimer == null)
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ExtendIdleAndRecordActivity)}: Initializing idle timer.");
                    // A period of Infinite makes the timer fire once.
                    _idleTimer = new Timer(OnIdle, null, 500, Timeout.Infinite);
                }
                else
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ExtendIdleAndRecordActivity)}: Extending idle timer.");
                    _idleTimer.Change(500, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// The idle timer callback. Under _lockIdle it retires the timer and sets the idle signal,
        /// returning early if the signal is already set because an earlier firing handled this
        /// quiet period. Errors are then dispatched outside _lockIdle, so new activity can re-arm
        /// the countdown meanwhile. The completion signal is set in finally, even if dispatching
        /// throws.
        /// </summary>
        private void OnIdle(object data)
        {
            lock (_lockIdle)
            {
                // Nulling the field makes the next activity create a fresh timer instead of
                // changing this disposed one.
                _idleTimer?.Dispose();
                _idleTimer = null;
                if (_idleSignal.WaitOne(0))
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(OnIdle)}: Tool is idle; already handled.");
                    return;
                }

                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(OnIdle)}: Tool is idle.  Setting idle signal and processing errors.");
                // Must be set before processing, because ProcessErrors, called below on this
                // thread or by the operation, blocks until this signal is set.
                _idleSignal.Set();
            }

            try
            {
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(OnIdle)}: Tool is idle.  Waiting for operation state lock.");
                lock (LockOperationStateChanges)
                {
                    if (CurrentOperation is
#nullable enable
                        IMCRemOperation curOp && (
                        curOp.State == RemOperationState.Executing ||
#nullable disable
                        curOp.State == RemOperationState.Stopping))
                    {
                        AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(OnIdle)}: Telling current operation to process errors.");
                        // With an active operation, the collected errors are left to the
                        // operation's own ProcessErrors, and the tool raises nothing itself.
                        curOp.ProcessErrors();
                        return;
                    }

                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(OnIdle)}: Processing errors.");
                    // With no active operation, the worst error is raised as a tool-level error;
                    // ProcessErrors returns null when nothing was collected.
                    RemToolError errors = ProcessErrors();
                    if (errors != null)
                    {
                        RaiseError(errors);
                    }
                }
            }
            finally
            {
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(OnIdle)}: Tool is idle; processing complete.");
                // In finally so that WaitForIdle callers are released even if forwarding or
                // raising the error throws.
                _idleProcessingComplete.Set();
            }
        }

        /// <summary>
        /// Returns true once idle processing has finished, or at once if there has been no activity
        /// since ServerReady, because that signal starts set. Returns false on timeout, and a null
        /// timeout waits indefinitely.
        /// </summary>
        public bool WaitForIdle(int? millisecondsTimeout = null)
        {
            if (millisecondsTimeout != null)
            {
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(WaitForIdle)}: Waiting up to {millisecondsTimeout} ms for tool to idle.");
                if (_idleProcessingComplete.WaitOne(millisecondsTimeout.Value))
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(WaitForIdle)}: Tool is idle.");
                    return true;
                }
                else
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(WaitForIdle)}: Timed out waiting for tool to idle after {millisecondsTimeout} ms.");
                    return false;
                }
            }
            else
            {
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(WaitForIdle)}: Waiting indefinitely for tool to idle.");
                return _idleProcessingComplete.WaitOne();
            }
        }

        /// <summary>
        /// Blocks until the tool is idle, then drains the bucket and returns one representative
        /// error, or null if there are none. Priority is the first Critical, else the first
        /// MaxLevelExceeded, else the first recorded. For example, [General A, MaxLevel B, General
        /// C] yields B; with treatAllErrorsCritical, a Critical copy of B is returned. The other
        /// errors are only logged.
        /// </summary>
        public RemToolError ProcessErrors(bool treatAllErrorsCritical = false)
        {
            AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ProcessErrors)}: Waiting for tool to idle.");
            _idleSignal.WaitOne();
            lock (_lockErrors)
            {
                if (!_errorBucket.Any())
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ProcessErrors)}: No errors.");
                    return null;
                }

                RemToolError worstError = _errorBucket.FirstOrDefault(e => e.Type == RemToolErrorType.Critical) ??
                    _errorBucket.FirstOrDefault(e => e.Type == RemToolErrorType.MaxLevelExceeded) ??
                    _errorBucket.First();

                foreach (var error in _errorBucket)
                {
                    // Compares references, so exactly the chosen instance gets the ** mark even
                    // when another error has equal contents.
                    AutoRealEarHelper.LogMessage(
                        $"{nameof(IMCRemTool)}.{nameof(ProcessErrors)}: {((object)error == (object)worstError ? "**" : "  ")} ERROR: {error.Type} ({error.Error})");
                }

                // Cleared before returning, so each collected error is reported at most once.
                _errorBucket.Clear();

                if (treatAllErrorsCritical && worstError.Type != RemToolErrorType.Critical)
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ProcessErrors)}: Promoting worst (**) error to Critical.");
                    // The new instance keeps the message, exception and data of the chosen error;
                    // only its type changes.
                    worstError = new RemToolError(RemToolErrorType.Critical, worstError.Error, worstError.Exception, worstError.Data);
                }

                return worstError;
            }
        }

        /// <summary>
        /// BeyondOutputLimitation becomes MaxLevelExceeded, carrying the last limit sent as its
        /// data. Illegal or unsupported commands become Critical. Every other type becomes General,
        /// including the UnknownUnitCommandError that ExecuteCommand creates itself.
        /// </summary>
        private RemToolError CreateRemToolError(ErrorInfo error)
        {
            RemToolErrorType type = RemToolErrorType.General;
            object data = null;

            if (error.ErrorType == IMCErrorType.BeyondOutputLimitation)
            {
                type = RemToolErrorType.MaxLevelExceeded;
                // The value from the most recent SetMaxSoundLevel: 999 when -1 was passed, and 0
                // before any call.
                data = LastMaxSoundLevel;
            }
            else if (error.ErrorType == IMCErrorType.IllegalIMC2Command ||
                error.ErrorType == IMCErrorType.UnsuportedIMC2Command)
            {
                type = RemToolErrorType.Critical;
            }

            return new RemToolError(type, error.StatusText, data: data);
        }

        /// <summary>
        /// This method is called from the Officesystem thread as a callback-style communication with the current module.
        /// </summary>
        public void ServerReady(IIMCServerEx imcServer)
        {
            // There are three cases. No launch waiting: the offered server is stopped. Launch
            // waiting and not yet signalled: the server is accepted. Already signalled: the
            // duplicate is ignored, and its server is neither stored nor stopped.
            lock (_lockIMCServer)
            {
                if (_serverReadySignal == null)
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ServerReady)}: {nameof(ServerReady)} occurred after Launch timeout.");
                    StopServer(imcServer);
                }
                else if (!_serverReadySignal.WaitOne(0))
                {
                    IMCServer = imcServer;
                    _serverReadySignal.Set();

                    lock(_lockIdle)
                    {
                        // Both idle signals start set, so WaitForIdle and ProcessErrors return at
                        // once before any activity. Each accepted ServerReady replaces them.
                        _idleSignal = new ManualResetEvent(true);
                        _idleProcessingComplete = new ManualResetEvent(true);
                    }
                }
            }
        }

        /// <summary>
        /// This method is called from the Officesystem thread as a callback-style communication with the current module.
        /// </summary>
        /// <remarks>Make sure to dispatch the notification to keep the Officesystem thread responsive.</remarks>
        public void DataReady(object data)
        {
            // Make sure to dispatch to a background thread to keep the OfficeSystem thread responsive.
            Task.Factory.StartNew(() =>
            {
                // Nothing awaits this task, so exceptions are caught and logged here. Each
                // callback gets its own task, so callbacks may be handled concurrently and not
                // strictly in arrival order.
                try
                {
                    HandleDataReady(data);
                }
                catch (Exception e)
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(DataReady)}: Unhandled exception: {e}");
                }
            });
        }

        /// <summary>
        /// Dispatches on the runtime type of the payload. Heartbeats only refresh the connection,
        /// other DataReady packets go to OnData, ErrorInfo goes to OnError, and TargetData is only
        /// logged. Null or unknown payloads fall into the last branch.
        /// </summary>
        private void HandleDataReady(object data)
        {
            if (data is Himsa.IMC2.DataDefinitions.DataReady)
            {
                DataReady dr = (DataReady)data;
                if (dr.Status == DataReadyType.HeartBeat)
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(HandleDataReady)}: Heart beat received.");
                    SetConnected(true);
                }
                else
                {
                    AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(HandleDataReady)}: {dr.Side} - DataReady Received; Status: {dr.Status} -- StatusText: {dr.StatusText} -- CurrentOperation: {CurrentOperation?.GetType().Name}");
                    OnData(dr);
                }
            }
            else if (data is ErrorInfo)
            {
                ErrorInfo error = (ErrorInfo)data;
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(HandleDataReady)}: ErrorInfo Received; ErrorType: {error.ErrorType} -- StatusText: {error.StatusText} -- CurrentOperation: {CurrentOperation?.GetType().Name}");
                OnError(error);
            }
            else if (data is TargetData)
            {
                TargetData td = (TargetData)data;
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(HandleDataReady)}: TargetData Received; EventType: {td.EventType} StatusText: {td.StatusText} -- CurrentOperation: {CurrentOperation?.GetType().Name}");
            }
            else
            {
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(HandleDataReady)}: Received a DataReady event of an unexpected type!");
            }
        }

        /// <summary>
        /// Overload without a payload; any result other than Ok throws.
        /// </summary>
        public IMC2RetParam ExecuteCommand(IMCCommandEnum command, int info)
        {
            object dummy = null;
            return ExecuteCommand(command, info, ref dummy);
        }

        /// <summary>
        /// Calls CommandEx synchronously. Because retParam starts as Ok, a server that never writes
        /// it counts as success. Ng with an ErrorInfo in data records that error and throws. Any
        /// other non-Ok result not listed in allowedResults records a generated
        /// UnknownUnitCommandError and throws. Otherwise the result is returned, and data, passed
        /// by ref, holds the server's reply.
        /// </summary>
        public virtual IMC2RetParam ExecuteCommand(IMCCommandEnum command, int info, ref object data, IMC2RetParam[] allowedResults = null)
        {
            int retParam = (int)IMC2RetParam.Ok;
            // The payload is serialised to JSON only for the log line, and before the call, so it
            // shows what was sent.
            string dataString = data == null ? "<null>": Newtonsoft.Json.JsonConvert.SerializeObject(data);
            AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ExecuteCommand)}: Calling the {command.ToString()} command.  Info parameter: {info} -- Data parameter: {dataString}");

            try
            {
                IMCServer.CommandEx((int)command, info, ref data, ref retParam);
            }
            catch (Exception e)
            {
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ExecuteCommand)}: An exception was caught during the {command.ToString()} command: {e}");
                // Exceptions from the call itself are logged and rethrown unchanged, without being
                // added to the error bucket.
                throw;
            }

            IMC2RetParam returnedParam = (IMC2RetParam)retParam;
            AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ExecuteCommand)}: The returned result from the {command.ToString()} command is {returnedParam.ToString()}.");
            // Ng without an ErrorInfo payload skips this branch and is handled by the next one
            // like any other unexpected result.
            if (returnedParam == IMC2RetParam.Ng && data is ErrorInfo error)
            {
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ExecuteCommand)}: OcerError executing command {command.ToString()}.  Error Type: {error.ErrorType.ToString()}, Error Status: {error.StatusText}");
                // Besides the exception, the error goes into the bucket and restarts the idle
                // countdown, so ProcessErrors also reports it after the quiet period.
                ExtendIdleAndRecordActivity(error);
                throw new IMCCommandResultException(command, returnedParam, error);
            }
            else if (returnedParam != IMC2RetParam.Ok &&
                (allowedResults == null || !allowedResults.Contains(returnedParam)))
            {
                AutoRealEarHelper.LogMessage($"{nameof(IMCRemTool)}.{nameof(ExecuteCommand)}: Unexpected result executing command {command.ToString()}.  Result: {returnedParam.ToString()}");
                var extraErrorInfo = new ErrorInfo
                {
                    ErrorType = IMCErrorType.UnknownUnitCommandError
                };
                ExtendIdleAndRecordActivity(extraErrorInfo);
                throw new IMCCommandResultException(command, returnedParam);
            }

            return returnedParam;
        }

        
        /// <summary>
        /// Maps MeasureInstruments.SupportedSide to the IMC side with left and right swapped: Left
        /// gives Right, Right gives Left, Binaural gives Both, and anything else throws
        /// ArgumentException. ConvertSide applies the reverse mapping, so a round trip returns the
        /// starting side.
        /// </summary>
        public TSide IMCMeasureSide
        {
            get
            {
                switch (MeasureInstruments.SupportedSide)
                {
                    case FittingSide.Left:
                        return TSide.Right;
                    case FittingSide.Right:
                        return TSide.Left;
                    case FittingSide.Binaural:
                        return TSide.Both;
                    default:
                        throw new ArgumentException($"Unexpected side: {MeasureInstruments.SupportedSide}");
                }
            }
        }

        /// <summary>
        /// Reverse of IMCMeasureSide: an IMC Right gives fitting Left, and Left gives Right.
        /// </summary>
        public FittingSide ConvertSide(TSide side)
        {
            switch (side)
            {
                case TSide.Right: return FittingSide.Left;
                case TSide.Left: return FittingSide.Right;
                case TSide.Both: return FittingSide.Binaural;
                default:
                    throw new ArgumentException("TSide has an unexpected value: " + side.ToString());
            }
        }


        /// <summary>
        /// The limit most recently sent by SetMaxSoundLevel, attached as data to MaxLevelExceeded
        /// errors.
        /// </summary>
        public int LastMaxSoundLevel { get; set; }

        /// <summary>
        /// Sends one output limit for all 21 bands, and -1 is replaced by 999. For example, 110
        /// produces 21 points from 100 Hz to 10 000 Hz, each with Output 110. LastMaxSoundLevel is
        /// set before the command runs, so it holds the new value even if the command throws;
        /// failures surface only as exceptions.
        /// </summary>
        public void SetMaxSoundLevel(int maxSoundLevel)
        {
            // SetMaxSoundLevel requires 21 values.  Noah4.5.x only uses a subset, but we need to specify something 
            // for the full spectrum.
            maxSoundLevel = maxSoundLevel == -1
                ? 999
                : maxSoundLevel;
            List<MeasurementPoint> mp = new List<MeasurementPoint>(21);
            // The bound comes from the number of enum names, so each value from 0 to count-1 must
            // exist in _thirdOctaveValues.
            for (var i = 0; i < Enum.GetNames(typeof(ThirdOctave)).Length; i++)
            {
                var measurementPoint = new MeasurementPoint();
                measurementPoint.Frequency = _thirdOctaveValues[(ThirdOctave)i];
                measurementPoint.Output = maxSoundLevel;

                mp.Add(measurementPoint);
            }
            var soundLevel = new SoundLevel();
            soundLevel.Side = IMCMeasureSide;
            soundLevel.MeasurePoints = mp;
            LastMaxSoundLevel = maxSoundLevel;


            object data = soundLevel;
            IMC2RetParam result = ExecuteCommand(IMCCommandEnum.SetMaximumSoundLevel, 0, ref data);
        }

        /// <summary>
        /// Only side, identification, level, signal type, vocal effort and duration vary. Coupler,
        /// mode, resolution, output, angle, reference microphone and averaging are fixed, and no
        /// percentiles are requested. AveragingTime is the duration times 1000, so a duration of 15
        /// gives 15000.
        /// </summary>
        public MeasurementConditions CreateMeasurementConditions(TSide side, TMeasurementIdentification measurementIdentification,
            int inputLevel, TSignalType signalType, TVocalEffort vocalEffort, int signalDuration)
            => new MeasurementConditions()
            {
                Side = side,
                CouplerType = TCouplerType.Occlude,
                MeasurementIdentification = measurementIdentification,
                MeasurementMode = TMeasurementMode.OctavePoint,
                MeasurementResolution = TMeasurementResolution.TenHz,
                SignalType = signalType,
                SignalLevel = inputLevel,
                SignalDuration = signalDuration,
                SignalOutput = TSignalOutput.FrontEarPhoneDriveCircuit,
                FreeFieldAngle = 0,
                ReferenceMicrophonePostion = TReferenceMicrophonePosition.EarphoneReference,
                AveragingType = TAveragingType.ManualUntilStop,
                AveragingTime = signalDuration * 1000,
                VocalEffort = vocalEffort,
                Percentiles = null
            };

        /// <summary>
        /// Accepts Revised as well as Ok. When the server revises, its version comes back in data
        /// and each difference is logged; the caller's object is not updated and nothing is
        /// returned.
        /// </summary>
        public void SetMeasurementConditions(MeasurementConditions measurementConditions)
        {
            object data = measurementConditions;

            // The info argument 0 is passed with SetMeasurementConditions.
            const int requestedMeasurementConditions = 0;
            var returnParameter = ExecuteCommand(IMCCommandEnum.SetMeasurementConditions, requestedMeasurementConditions,
                ref data, new IMC2RetParam[] { IMC2RetParam.Revised });

            if (returnParameter == IMC2RetParam.Revised)
            {
                CompareMeasurementConditions(measurementConditions, (MeasurementConditions)data);
            }
        }

        /// <summary>
        /// Only logs; it never throws or returns a result. Each field that differs produces its own
        /// log line, and fields not listed here are not compared.
        /// </summary>
        private void CompareMeasurementConditions(MeasurementConditions requested, MeasurementConditions returned)
        {
            if (requested.CouplerType != returned.CouplerType)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: CouplerType: Requested: {0} Returned: {1}",
                    requested.CouplerType, returned.CouplerType));
            }
            if (requested.MeasurementIdentification != returned.MeasurementIdentification)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: MeasurementIdentification: Requested: {0} Returned: {1}",
                    requested.MeasurementIdentification, returned.MeasurementIdentification));
            }
            if (requested.MeasurementMode != returned.MeasurementMode)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: MeasurementMode: Requested: {0} Returned: {1}",
                    requested.MeasurementMode, returned.MeasurementMode));
            }
            if (requested.MeasurementResolution != returned.MeasurementResolution)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: MeasurementResolution: Requested: {0} Returned: {1}",
                    requested.MeasurementResolution, returned.MeasurementResolution));
            }
            if (requested.SignalDuration != returned.SignalDuration)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: SignalDuration: Requested: {0} Returned: {1}",
                    requested.SignalDuration, returned.SignalDuration));
            }
            if (requested.SignalLevel != returned.SignalLevel)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: SignalLevel: Requested: {0} Returned: {1}",
                    requested.SignalLevel, returned.SignalLevel));
            }
            if (requested.VocalEffort != returned.VocalEffort)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: VocalEffort: Requested: {0} Returned: {1}",
                    requested.VocalEffort, returned.VocalEffort));
            }
            if (requested.FreeFieldAngle != returned.FreeFieldAngle)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: FreeFieldAngle: Requested: {0} Returned: {1}",
                    requested.FreeFieldAngle, returned.FreeFieldAngle));
            }
            if (requested.SignalType != returned.SignalType)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: SignalType: Requested: {0} Returned: {1}",
                    requested.SignalType, returned.SignalType));
            }

            // Percentiles are compared only when some were requested. A null reply is logged as
            // zero returned, and otherwise the length and the first two entries are compared.
            if (requested.Percentiles != null)
            {
                if (returned.Percentiles == null)
                {
                    AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Set Measurement Conditions: Number of Percentiles: Requested: {0} Returned: 0",
                        requested.Percentiles.Length));
                }
                else
                {
                    if (requested.Percentiles.Length != returned.Percentiles.Length)
                    {
                        AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Set Measurement Conditions: Number of Percentiles: Requested: {0} Returned: {1}",
                            requested.Percentiles.Length, returned.Percentiles.Length));
                    }

                    // Both arrays must be non-empty before index 0 is read.
                    if ((requested.Percentiles.Length != 0 && returned.Percentiles.Length != 0) &&
                         requested.Percentiles[0] != returned.Percentiles[0])
                    {
                        AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Set Measurement Conditions: Percentiles[0]: Requested: {0} Returned: {1}",
                            requested.Percentiles[0], returned.Percentiles[0]));
                    }

                    // The second entry is compared only when both arrays have one.
                    if (requested.Percentiles.Length > 1 && returned.Percentiles.Length > 1 &&
                        requested.Percentiles[1] != returned.Percentiles[1])
                    {
                        AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Set Measurement Conditions: Percentiles[1]: Requested: {0} Returned: {1}",
                            requested.Percentiles[1], returned.Percentiles[1]));
                    }
                }
            }

            if (requested.CouplerAdapter != returned.CouplerAdapter)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: CouplerAdapter: Requested: {0} Returned: {1}",
                    requested.CouplerAdapter, returned.CouplerAdapter));
            }

            if (requested.EarPiece != returned.EarPiece)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: EarPiece: Requested: {0} Returned: {1}",
                    requested.EarPiece, returned.EarPiece));
            }


            if (requested.TransducerType != returned.TransducerType)
            {
                AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Set Measurement Conditions: TransducerType: Requested: {0} Returned: {1}",
                    requested.TransducerType, returned.TransducerType));
            }

            // A null requested id is never compared. An empty requested id against a null reply
            // counts as matching, and only a non-empty requested id is logged as missing.
            if (requested.TransducerId != null)
            {
                if (returned.TransducerId == null)
                {
                    if (requested.TransducerId != "")
                    {
                        AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Set Measurement Conditions: TransducerId: Requested: {0} Returned: null",
                            requested.TransducerId));
                    }
                }
                else if (requested.TransducerId != returned.TransducerId)
                {
                    AutoRealEarHelper.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Set Measurement Conditions: TransducerId: Requested: {0} Returned: {1}",
                        requested.TransducerId, returned.TransducerId));
                }
            }
        }

        /// <summary>
        /// REUG conditions: a unit measurement on the current measure side with a pulse signal, no
        /// vocal effort and a duration of 5.
        /// </summary>
        public virtual MeasurementConditions CreateREUGConditions(int inputLevel)
            => CreateMeasurementConditions(IMCMeasureSide,
                TMeasurementIdentification.Unit, inputLevel, TSignalType.Pulse, TVocalEffort.NotSet, 5);

        /// <summary>
        /// A single speech-signal condition at the level InputLevels gives for the category, with
        /// duration 15, which makes AveragingTime 15000.
        /// </summary>
        public virtual IEnumerable<MeasurementConditions> CreateISTSConditions(InputLevelCategory inputLevel)
            => new[]
            {
                CreateMeasurementConditions(IMCMeasureSide,
                    TMeasurementIdentification.OtioAcousticsRealEar, InputLevels[inputLevel],
                    TSignalType.Frog, TVocalEffort.Normal, 15 /* for 8 second signal, 10 seconds settling, 2 seconds averaging and 3 seconds buffer... */)
            };

        /// <summary>
        /// Returns null, not an empty sequence, in this class.
        /// </summary>
        public virtual IEnumerable<MeasurementConditions> CreateMPOSweepConditions(int mpoSweepLevel)
            => null;

        #region IMC Command Helper Functions

        // Determines the indices of the aided measurements associated with specific input levels.
        // Since certain IMC commands update the screen directly, we must set aided measurements not in the "drawn"
        // part of the screen (all except the first one since the screen always draws the top one), by specifying 
        // different indices for each type.
        public virtual IReadOnlyPair<int?> DetermineAidedMeasurementIndices(InputLevelCategory inputLevel, TSide side)
        {
            // Redmine Ticket 2942:  To attempt to prevent Ocers we're going to send any user changes from the UI
            // only into the first aided measurement on the screen.  Other aided measurements, used for other tests
            // like MPO/REAR, go into other aided measurement screen slots.
            // Note the case in which we want to keep all slots the same number, each updated as needed. E.g Supporting 
            // scenarios in MedRx2/Affinity, etc.
            int aidedDefinitionIndex;

            // A level seen for the first time gets the next free index, equal to the number of
            // levels already tracked, so slots are handed out 0, 1, 2 in order of first request.
            // For example, Soft then Loud gives 0 and 1, and a later request for Soft reuses 0.
            if (AidedMeasurementIndices.ContainsKey(inputLevel))
            {
                // The stored index is read from the pair's first element.
                aidedDefinitionIndex = AidedMeasurementIndices[inputLevel].First().Value;
            }
            else
            {
                // Counted before the new entry is added, so the first level tracked gets index 0.
                aidedDefinitionIndex = AidedMeasurementIndices.Count();
                AidedMeasurementIndices[inputLevel] = new Pair<int?>();
            }



            // LL001176 LAME Line - We have to populate the AidedMeasurementIndices with every 
            // side we care about.  We can't simply set a null valued indicator like we used to do.
            // The only exception is the special case of the Both side.
            // If we don't populate an index, everything else works as expected, but ClearAidedMeasurementCurves() throws a KeyNotFoundException.

            // For future maintenence reasons we do the call to GetSingleDormerex2SideIterator() so that if more sides are 
            // ever added to the singleton Fitting Side enum, we won't forget to deal with them here.
            foreach (IDormerexSide s in ConvertSide(side).GetSingleDormerex2SideIterator())
            {
                // Writes the same index for each single side of the converted side, so Both fills
                // both sides of the pair.
                AidedMeasurementIndices[inputLevel][s] = aidedDefinitionIndex;
            }

            // Returns the pair stored in the dictionary itself, which later calls update and
            // ClearAllMeasurementCurves removes.
            return AidedMeasurementIndices[inputLevel];
        }

        /// <summary>
        /// Does nothing in this class.
        /// </summary>
        public virtual void ClearAidedMeasurementCurves(InputLevelCategory inputLevel)
        { // Override only in derived classes that have Clear Curve capability
        }


        /// <summary>
        /// Skipped unless the UI feature is enabled and SupportsStoreData is true. With clearReug,
        /// only REUG slot 0 is cleared. Otherwise each tracked level's first index is cleared as an
        /// Aided curve, plus MPO slot 0 when MPO is tracked. The indices are forgotten afterwards,
        /// so allocation restarts at 0; if the command throws, they are kept.
        /// </summary>
        public virtual void ClearAllMeasurementCurves(bool clearReug = false)
        {
            if (!UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.MeasurementsUsesAidedCurves) || !SupportsStoreData)
                return;

            List<Tuple<int, TCurveTypeCode>> curves = new List<Tuple<int, TCurveTypeCode>>();
            if (clearReug)
            {
                curves.Add(new Tuple<int, TCurveTypeCode>(0, TCurveTypeCode.REUG));

                AutoRealEarHelper.LogMessage($"{GetType().Name}.{nameof(ClearAllMeasurementCurves)}: Clearing REUG curves from the REM module.");
            }
            else
            {
                // Uses each pair's first element only, matching how
                // DetermineAidedMeasurementIndices reads stored indices.
                foreach (int index in AidedMeasurementIndices.Values.Select(s => s.First()))
                {
                    curves.Add(new Tuple<int, TCurveTypeCode>(index, TCurveTypeCode.Aided));
                }

                if (AidedMeasurementIndices.ContainsKey(InputLevelCategory.MPO))
                {  // Clear the MPO definition (ID=0) if it is present which happens with Avant...
                    curves.Add(new Tuple<int, TCurveTypeCode>(0, TCurveTypeCode.MPO));
                }

                AutoRealEarHelper.LogMessage($"{GetType().Name}.{nameof(ClearAllMeasurementCurves)}: Clearing REAR/MPO curves from the REM module.");
            }

            object data = new ClearCurves() { Curves = curves };
            var ret = ExecuteCommand(IMCCommandEnum.ClearCurves, 0, ref data);

            // Clear the indices as we've removed any cache of them in REM.
            // For all non-Avant tools they are in fact cleared, for Avant they are not.
            AidedMeasurementIndices.Clear();
        }

        /// <summary>
        /// Skipped under the same two conditions as ClearAllMeasurementCurves. A failure is logged
        /// and not rethrown, but ExecuteCommand has already recorded it, so the next idle pass
        /// still reports it.
        /// </summary>
        public virtual void StoreData()
        {
            if (!UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.MeasurementsUsesAidedCurves) || !SupportsStoreData)
                return;

            try
            {   // the store data method with "global" info (0).
                ExecuteCommand(IMCCommandEnum.StoreData, 0);
            }
            catch (Exception e)
            {
                AutoRealEarHelper.LogError($"{GetType().Name}.{nameof(StoreData)}: Unexpected error storing data.", e);
            }
        }

        #endregion
    }
}
