using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.FittingViews.AutoRealEar
{
    /// <summary>
    /// Wrapper class to operate a REM tool from FittingViews-based UI/MVC classes.</p>
    /// </summary>
    public abstract class RemTool : IDisposable
    {
        /// <summary>
        /// Guards only the compare-and-set in UpdateConnectionStatus, so concurrent callers cannot
        /// raise ConnectionStatusChanged twice for the same change.
        /// </summary>
        private readonly object _lockConnectionStatus = new object();

        /// <summary>
        /// Unique ID for the tool type.
        /// </summary>
        public abstract string Id { get; }

        /// <summary>
        /// Display name for the tool type.
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Model name attribute to use for VeroLog data logging.
        /// </summary>
        public abstract string ModelName { get; }

        /// <summary>
        /// True if the tool supports unaided REUG and ISTS measurements.</p>
        /// </summary>
        public virtual bool SupportsUnaidedMeasurement => true;

        /// <summary>
        /// Allowed MPO sweep levels explicitly allowed for deactivation by customers.
        /// 
        /// NOTE: Do NOT add anything other than 80 and 85 to this list without
        /// verifying with multiple customers.
        /// </summary>
        public static readonly int[] AllowedMPOSweepLevels = {
            80,
            85,
        };

        /// <summary>
        /// If true, there is a problem initializing a REM tool that can be remediated
        /// by some reconfiguration of the FpSuite application database.</p>
        /// </summary>
        public bool HasInitializationProblem { get; protected set; }

        /// <summary>
        /// Non-localized error message explaining the cause of a REM tool initialization
        /// problem. If set, highly recommend using this message is the user message shown
        /// to the FpSuite application end user, as it is usually constructed to explain
        /// very specific configuration problems that depend on deep knowledge of the FpSuite
        /// database.</p>
        /// </summary>
        public string InitializationProblem { get; protected set; }

        /// <summary>
        /// Returns additional information about the REM tool displayed along with the tool name.<p/>
        /// 
        /// Default return value is null.</p>
        /// </summary>
        public virtual string DisplayDetails => null;

        /// <summary>
        /// Sides calibrated on the REM tool.<p/>
        /// 
        /// Must be set by REM tools before the instruments are pushed and a REUG measurement
        /// made. Used by launch operations to push instrument calibration offsets to the 
        /// fitting platform.</p>
        /// </summary>
        public FittingSide SidesCalibrated { get; set; } = FittingSide.None;

        /// <summary>
        /// Side to use for measurement operations. May or may not be the same as the side being anchored
        /// in the FpSuite 2.x fitting workflow (if so, measurement results are transferred to the working
        /// fitting sides for display in and manipulation by FpSuite 2.x).
        /// </summary>
        public FittingSide MeasureSide { get; private set; }

        /// <summary>
        /// Instruments on which sides are supported for the REM tool.</p>
        /// </summary>
        public IReadOnlyPair<IFittingInstrument> SupportedInstruments { get; private set; }

        /// <summary>
        /// Instruments to use for measurement operations.</p>
        /// </summary>
        public IReadOnlyPair<IFittingInstrument> MeasureInstruments
        {
            get
            {
                // The pair is viewed from MeasureSide, so this is only meaningful after
                // InitializeParameters has set both SupportedInstruments and MeasureSide.
                return this.SupportedInstruments.ViewFrom(this.MeasureSide);
            }
        }

        /// <summary>
        /// Input levels supported by the REM tool if it only perofrms ISTS measurements.</p>
        /// 
        /// REM tools must either support ISTS measurements, perform REUG measurements, or both.</p>
        /// 
        /// Default return value is null.</p>
        /// </summary>
        public virtual IEnumerable<int> SupportedISTSLevels => null;

        /// <summary>
        /// Input levels supported by the REM tool if it only perofrms REUG measurements.</p>
        /// 
        /// REM tools must either support ISTS measurements, perform REUG measurements, or both.</p>
        /// 
        /// Default return value is null.</p>
        /// </summary>
        public virtual IEnumerable<int> SupportedMPOSweepLevels => null;

        /// <summary>
        /// If true, tool supports MPO enforcement using computed MaxSoundLevel value.</p>
        /// 
        /// Default value is true.</p>
        /// </summary>
        public virtual bool SupportsMaxSoundLevel { get; set; } = true;

        /// <summary>
        /// Read-only view over _inputLevels, holding Soft, Medium and Loud levels. It is null until
        /// InitializeParameters runs.
        /// </summary>
        public ReadOnlyDictionary<InputLevelCategory, int> InputLevels { get; private set; }

        /// <summary>
        /// Stimuli supported by the REM tool.</p>
        /// 
        /// Default return value is null.</p>
        /// </summary>
        public virtual IEnumerable<KeyValuePair<string, string>> SupportedStimuli => null;

        /// <summary>
        /// Current stimulus for the REM tool.</p>
        /// </summary>
        public string Stimulus { get; set; } = null;

        /// <summary>
        /// Current connection status of the REM tool.</p>
        /// </summary>
        public RemToolConnectionStatus ConnectionStatus { get; private set; } = RemToolConnectionStatus.Disconnected;

        /// <summary>
        /// Signal raised when the connection status of the instance changes.</p>
        /// </summary>
        public event RemToolEventHandler ConnectionStatusChanged;

        /// <summary>
        /// Operation for REM tool launch (connection).</p>
        /// 
        /// Must support the methods and properties of the <see cref="IRemOperation"/> interface.</p>
        /// </summary>
        public IRemOperation LaunchOperation { get; protected set; } = null;

        /// <summary>
        /// Operation for REM tool calibration.</p>
        /// 
        /// Must support the methods and properties of the <see cref="IRemCalibrationOperation"/> interface.</p>
        /// </summary>
        public IRemCalibrationOperation CalibrationOperation { get; protected set; } = null;

        /// <summary>
        /// Operation for REM tool unaided measurement.</p>
        /// 
        /// Must support the methods and properties of the <see cref="IRemUnaidedOperation"/> interface.
        /// </p>
        /// </summary>
        public IRemUnaidedOperation UnaidedOperation { get; protected set; } = null;

        /// <summary>
        /// Operation for REM tool aided measurement.</p>
        /// 
        /// Must support the methods and properties of the <see cref="IRemAidedOperation"/> interface.</p>
        /// </summary>
        public IRemAidedOperation AidedOperation { get; protected set; } = null;

        /// <summary>
        /// Calibration capabilitiy of the tool. Intended for primary use as a key
        /// in lookup dictionaries.<p/>
        /// </summary>
        public abstract RemToolCalibrationCapability CalibrationCapability { get; }

        /// <summary>
        /// Indicates if the tool is an actual physical device or a simulated device.
        /// </summary>
        public abstract bool IsSimulated { get; }

        /// <summary>
        /// Error reporting delegate.
        /// </summary>
        public event RemToolErrorHandler ToolError;

        /// <summary>
        /// Derived tools must call InitializeParameters and InitializeOperations before use. Until
        /// then InputLevels, Targets and the operations are null.
        /// </summary>
        protected RemTool() { }

        /// <summary>
        /// Backing stores that subclasses may fill. The public read-only views wrap these
        /// instances, so entries added here become visible through InputLevels and Targets.
        /// </summary>
        protected Dictionary<InputLevelCategory, int> _inputLevels;
        protected Dictionary<InputLevelCategory, Dictionary<Side, SortedList<int, double>>> _targets;

        /// <summary>
        /// Read-only only at the top level. The inner side dictionaries and frequency lists stay
        /// mutable to anyone holding this.
        /// </summary>
        public ReadOnlyDictionary<InputLevelCategory, Dictionary<Side, SortedList<int, double>>> Targets { get; private set; }

        /// <summary>
        /// Resets side, instruments, levels, targets, stimulus and the initialization problem. It
        /// can be called again to reconfigure, and each call replaces the dictionaries, so earlier
        /// references to InputLevels or Targets go stale.
        /// </summary>
        public virtual void InitializeParameters(FittingSide measureSide,
                                                 IReadOnlyPair<IFittingInstrument> instruments,
                                                 int softInputLevel,
                                                 int mediumInputLevel,
                                                 int loudInputLevel,
                                                 string fittingFormula = null,
                                                 string stimulus = null)
        {
            this.MeasureSide = measureSide;
            this.SupportedInstruments = instruments;

            // The public views are rebuilt together with their backing dictionaries so each
            // wrapper always wraps the current instance.
            _inputLevels = new Dictionary<InputLevelCategory, int>();
            InputLevels = new ReadOnlyDictionary<InputLevelCategory, int>(_inputLevels);
            _targets = new Dictionary<InputLevelCategory, Dictionary<Side, SortedList<int, double>>>();
            Targets = new ReadOnlyDictionary<InputLevelCategory, Dictionary<Side, SortedList<int, double>>>(_targets);

            // A null ISTS level list means any level is accepted as given.
            if (this.SupportedISTSLevels == null)
            {
                _inputLevels[InputLevelCategory.Soft] = softInputLevel;
                _inputLevels[InputLevelCategory.Medium] = mediumInputLevel;
                _inputLevels[InputLevelCategory.Loud] = loudInputLevel;
            }
            else
            {
                // The medium level must match exactly, because it is the one value that is never
                // snapped. A mismatch throws, and the tool is then only partly initialized.
                if (!this.SupportedISTSLevels.Any(l => l == mediumInputLevel))
                {
                    throw new Exception($"Tool does not support average input level = {mediumInputLevel}");
                }

                List<int> allowedInputLevels = new List<int>(this.SupportedISTSLevels);

                // Soft and loud snap to the nearest supported level. With levels {55, 65, 75},
                // soft 50 gives 55 and loud 80 gives 75. On a tie, MinBy keeps the first in list
                // order. An empty list passes the medium check only if it already threw, so it
                // never reaches here.
                _inputLevels[InputLevelCategory.Soft] = allowedInputLevels.MinBy(x => Math.Abs(x - softInputLevel));
                _inputLevels[InputLevelCategory.Medium] = mediumInputLevel;
                _inputLevels[InputLevelCategory.Loud] = allowedInputLevels.MinBy(x => Math.Abs(x - loudInputLevel));
            }

            // Stimulus is cleared on every call, so an unsupported, blank or null request leaves
            // it null rather than keeping an earlier value. The key match ignores case, but the
            // caller's spelling is what gets stored.
            this.Stimulus = null;
            if (this.SupportedStimuli != null &&
                !string.IsNullOrWhiteSpace(stimulus) &&
                this.SupportedStimuli.Any(s => s.Key.Equals(stimulus, StringComparison.OrdinalIgnoreCase)))
            {
                this.Stimulus = stimulus;
            }

            // Cleared last, so a derived override that calls the base first and then detects a
            // problem can set these afterwards.
            this.HasInitializationProblem = false;
            this.InitializationProblem = null;
        }

        public virtual bool UsesHighVocalEffortForLoudInput
        {
            get
            {
                return false;
            }
        }
        

        /// <summary>
        /// Required - sets up the LaunchOperation, CalibrationOperation,
        /// UnaidedOpeartion, and AidedOperation instances for the particular implementation.
        /// </summary>
        public void InitializeOperations()
        {
            // Runs only once. If any operation is already set, the call does nothing, so handlers
            // are never subscribed twice.
            if (LaunchOperation == null && CalibrationOperation == null && UnaidedOperation == null && AidedOperation == null)
            {
                // The override must set all four operations. A null Launch, Calibration or Aided
                // operation would throw on the subscriptions below.
                OnInitializeOperations();
                this.LaunchOperation.StateUpdated += Operation_StateUpdated;
                this.CalibrationOperation.StateUpdated += Operation_StateUpdated;
                // The unaided operation may be left null when unaided measurement is not
                // supported, so it is only subscribed in that case.
                if (SupportsUnaidedMeasurement)
                {
                    this.UnaidedOperation.StateUpdated += Operation_StateUpdated;
                }
                this.AidedOperation.StateUpdated += Operation_StateUpdated;
            }
        }

        protected abstract void OnInitializeOperations();


        /// <summary>
        /// Disconnects from the REM tool and updates the Connection Status member.
        /// </summary>
        public virtual void Disconnect()
        {
            UpdateConnectionStatus(RemToolConnectionStatus.Disconnected);
        }

        /// <summary>
        /// Raises ConnectionStatusChanged only on a real change and while holding the lock.
        /// Handlers run on the caller's thread and must not block waiting on another status update.
        /// </summary>
        protected void UpdateConnectionStatus(RemToolConnectionStatus status)
        {
            lock (_lockConnectionStatus)
            {
                if (this.ConnectionStatus != status)
                {
                    this.ConnectionStatus = status;
                    this.ConnectionStatusChanged?.Invoke(this);
                }
            }
        }

        protected void RaiseError(RemToolError error)
        {
            AutoRealEarHelper.LogMessage($"RemTool.RaiseError: Raising tool error: {error.Type} ({error.Error})");
            // Only the log line runs synchronously. Listeners are notified, and the tool
            // disconnected, on a thread-pool task, so the caller never re-enters Disconnect
            // directly.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Non-critical errors are only logged and never reach ToolError.
                    if (error.Type == RemToolErrorType.Critical)
                    {
                        this.ToolError?.Invoke(this, error);
                        AutoRealEarHelper.LogMessage($"RemTool.RaiseError: Disconnecting tool on critical tool error");
                        this.Disconnect();
                    }
                }
            );
        }

        /// <summary>
        /// Runs on the pool for the same reason: Disconnect happens outside the operation's own
        /// state callback.
        /// </summary>
        private void Operation_StateUpdated(IRemOperation sender)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    // Only a critical error in Error state disconnects. Other states and
                    // non-critical errors are ignored here.
                    if (sender.State == RemOperationState.Error &&
                        sender.Error.Type == RemToolErrorType.Critical)
                    {
                        AutoRealEarHelper.LogMessage($"RemTool.Operation_StateUpdated: Disconnecting tool on critical operation error");
                        this.Disconnect();
                    }
                }
            );
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Each operation is unsubscribed before it is disposed, so late state updates cannot
        /// trigger a disconnect. Null checks allow disposal before InitializeOperations has run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.LaunchOperation != null)
            {
                LaunchOperation.StateUpdated -= Operation_StateUpdated;
                LaunchOperation.Dispose();
            }

            if (this.CalibrationOperation != null)
            {
                this.CalibrationOperation.StateUpdated -= Operation_StateUpdated;
                this.CalibrationOperation.Dispose();
            }

            if (this.UnaidedOperation != null)
            {
                this.UnaidedOperation.StateUpdated -= Operation_StateUpdated;
                this.UnaidedOperation.Dispose();
            }

            if (this.AidedOperation != null)
            {
                this.AidedOperation.StateUpdated -= Operation_StateUpdated;
                this.AidedOperation.Dispose();
            }
        }
    }
}
