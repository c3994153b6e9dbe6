/*
 * Runs a feedback-cancellation initialization on a connected device. ExecuteInternalAsync puts the
 * device in the required fitting session, mutes it, stops the DSP and captures starting parameter
 * values, then runs a module on the device and reads back its results. On success it writes the
 * processed values; otherwise it hands over to a retry strategy and, if that also fails, restores
 * the captured values and resets the feedback parameters. Every setup step that changes device
 * state queues an undo action in CancelActions, and the finally block always runs that queue.
 * Derived classes supply the strategy and adapter fields that the run depends on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using JetBrains.Annotations;

using static PRINOZO.Common.Logging.ExtendCategorizedLogger;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    /// <summary>
    /// T is the parameter container that the serializer fills from and writes to the device. The TC
    /// instance is only stored in Calculations for derived classes; nothing in this class reads it.
    /// </summary>
    public abstract class CommonFeedbackCanceller<T, TC> : IFeedbackCanceller where T : CommonFeedbackCancellationParameters, new()
    {
        /// <summary>
        /// CaptureInitialValuesAsync reads IsDspRunning to decide whether processing must be
        /// stopped, and queues the matching re-enable only in that case.
        /// </summary>
        [UsedImplicitly] [NeedsDependency] private IDspRunningStatusToggle _isDspRunningStatusToggle;

        /// <summary>
        /// Checked before muting, so an unmute is queued only for a device this class muted itself.
        /// </summary>
        [UsedImplicitly] [NeedsDependency] private IMutedStatusToggle _isMutedStatusToggle;

        /// <summary>
        /// Handles every read, write, default lookup and commit. The reset methods leave
        /// CommitWritesAsync to the caller when commitChanges is false, as the failure path in
        /// ExecuteInternalAsync does.
        /// </summary>
        [UsedImplicitly] [NeedsDependency] protected IDigitalParameterAccessAndConfiguration ParameterAccess;

        [UsedImplicitly] [NeedsDependency] protected ISetFittingSessionStatusCommand SetFittingSessionStatusCommand;

        /// <summary>
        /// Read only by the Serializer property, so it must be injected before Serializer is first
        /// used.
        /// </summary>
        [UsedImplicitly] [NeedsDependency] protected ParameterSerializerFactory SerializationMode;

        [UsedImplicitly] [NeedsDependency] protected ILegacyRefreshMemoryCommand LegacyRefreshMemoryCommand;

        /// <summary>
        /// Optional; when it is null, CalculateDigitalGainAsync returns without adding per-memory
        /// gain to the diagnostics.
        /// </summary>
        [UsedImplicitly] [NeedsDependency(Required = false)] protected IConstantSet VolumeControlGain;

        /// <summary>
        /// This class only reads the flag: CaptureInitialValuesAsync refreshes cached values
        /// instead of doing a full read when it is true.
        /// </summary>
        [UsedImplicitly] protected bool SecondAttempt;

        /// <summary>
        /// Set from the constructor's millisecond argument and passed to every module run.
        /// </summary>
        [UsedImplicitly] protected TimeSpan ExecuteSubprogramTime;

        [UsedImplicitly] protected TC Calculations;

        /// <summary>
        /// Snapshot taken before the module runs; it is written back when every attempt fails.
        /// </summary>
        [UsedImplicitly] protected T InitialParameters;

        /// <summary>
        /// Starts with the same values as InitialParameters, is then overwritten with the values
        /// read after the module runs, and is written to the device on success.
        /// </summary>
        [UsedImplicitly] protected T PostFbcParameters;

        /// <summary>
        /// May be null; each use goes through a null check, so a canceller without a noise
        /// generator skips those steps.
        /// </summary>
        [UsedImplicitly] [SubMembersNeedDependencies] protected INoiseGeneratorLevelAccess NoiseGeneratorLevelAccess;

        private IParameterSerializer<T> _serializer;

        /// <summary>
        /// Created on first access and cached for the rest of the object's lifetime.
        /// </summary>
        protected IParameterSerializer<T> Serializer
        {
            get { return _serializer ?? (_serializer = SerializationMode.ParameterSerializerFor<T>()); }
        }

        /// <summary>
        /// Undo actions for the current run. ExecuteCancelActions runs them in the order they were
        /// added, then clears the list.
        /// </summary>
        protected List<Func<Task>> CancelActions { get; }

        /// <summary>
        /// Never null, because the constructor swaps a null logger for a discarding one.
        /// </summary>
        protected ICategorizedLogger Logger { get; }

        [SubMembersNeedDependencies] [UsedImplicitly] private readonly FeedbackCancellationModuleProcessor _moduleProcessor;
        private readonly FittingSessionType _fittingSessionType;

        /// <summary>
        /// Derived classes must assign the strategies and adapters before ExecuteAsync, because the
        /// run dereferences them without null checks (for example RetryAdapter in
        /// PerformObjectInitialization).
        /// </summary>
        protected IRetryStrategy<T> Retry;
        protected IRetryAdapter<T> RetryAdapter;
        protected IReadCalculationResultStrategy ReadCalculationResult;
        protected IReadCalculationResultAdapter ReadCalculationResultAdapter;
        protected IProcessFeedbackCancellationResultsStrategy<T> ProcessFeedbackCancellationResults;
        protected IProcessFeedbackCancellationResultsAdapter<T> ProcessFeedbackCancellationResultsAdapter;

        protected CommonFeedbackCanceller(
            ICategorizedLogger logger,
            FeedbackCancellationModuleProcessor moduleProcessor,
            TC calculations,
            INoiseGeneratorLevelAccess noiseGeneratorLevelAccess,
            FittingSessionType fittingSessionType,
            uint executeSubprogramTime = 3000)
        {
            CancelActions = new List<Func<Task>>();
            // Default is rejected here, so CaptureInitialValuesAsync always compares against a
            // concrete session type.
            if (fittingSessionType == FittingSessionType.Default)
            {
                throw new ArgumentOutOfRangeException(nameof(fittingSessionType), fittingSessionType, "Not a valid fitting session type for this command.");
            }

            Logger = logger ?? DiscardCategorizedLogger.Common;
            Calculations = calculations;
            _moduleProcessor = moduleProcessor;
            _fittingSessionType = fittingSessionType;

            // The default of 3000 becomes a TimeSpan of three seconds.
            ExecuteSubprogramTime = TimeSpan.FromMilliseconds(executeSubprogramTime);

            // Both containers start empty and are filled by CaptureInitialValuesAsync before
            // anything reads them.
            InitialParameters = new T();
            PostFbcParameters = new T();

            NoiseGeneratorLevelAccess = noiseGeneratorLevelAccess; 
        }

        /// <summary>
        /// The public entry always runs as an initial entry, so retry state and noise-generator
        /// initialization are reset first. Only the token and side are passed on.
        /// </summary>
        public virtual async Task<FeedbackCancellationResult> ExecuteAsync(CancellationToken cancellationToken, bool treatAsRetry, bool hasDirectionalMic = true, bool hasInwardFacingMic = false, Side side = Side.Unknown)
        {
            return await ExecuteInternalAsync(true, cancellationToken, side).ConfigureAwait(false);
        }

        public event EventHandler<FeedbackCancellationProgressEventArgs> ProgressChanged; 

        /// <summary>
        /// When isInitialEntryToExecute is false, PerformObjectInitialization does nothing, and a
        /// final failure restores InitialParameters without the full feedback-parameter reset.
        /// </summary>
        protected virtual async Task<FeedbackCancellationResult> ExecuteInternalAsync(bool isInitialEntryToExecute, CancellationToken cancellationToken, Side side = Side.Unknown)
        {
            PerformObjectInitialization(isInitialEntryToExecute);
            // Side is recorded up front, so a result returned from this method carries the
            // caller's side even when processing fails.
            var result = new FeedbackCancellationResult { FBCDiagnosticData = new FBCDiagnosticData(), Side = side };

            try
            {
                Logger.Info("Preparing device for module execution");
                var timer = Stopwatch.StartNew();
                // Besides reading parameters, this step queues the undo actions that the finally
                // block relies on.
                await CaptureInitialValuesAsync().ConfigureAwait(false);
                Logger.Info("Initialization completed ({0})", timer.Elapsed);

                // Cancellation raises an exception instead of returning a result; the finally
                // block still undoes the device changes made so far.
                cancellationToken.ThrowIfCancellationRequested();

                Logger.Info("Executing module");
                timer.Restart();
                await ExecuteFeedbackCancellationAsync().ConfigureAwait(false);
                Logger.Info("Module execution completed ({0})", timer.Elapsed);

                cancellationToken.ThrowIfCancellationRequested();

                // Inputs are stored on the adapter because the processing strategy reads them from
                // there. The stimulus level is also copied into diagnostics.
                ProcessFeedbackCancellationResultsAdapter.Inputs = await RetreiveFeebackCancellationResultsAsync().ConfigureAwait(false);
                result.FBCDiagnosticData.Data[FeedbackCancellationDiagnosticType.NoiseGeneratorLevel] = ProcessFeedbackCancellationResultsAdapter.Inputs.StimulusLeveldBFS;

                cancellationToken.ThrowIfCancellationRequested();

                Logger.Info("Processing module results");
                timer.Restart();
                // A false result is handled as a recoverable failure and sent to the retry
                // strategy, not reported as an exception.
                var isProcessInitializationResultsSuccessful = await ProcessFeedbackCancellationResults.ProcessInitializationResultsAsync(ProcessFeedbackCancellationResultsAdapter, result.FBCDiagnosticData).ConfigureAwait(false);
                if (isProcessInitializationResultsSuccessful)
                {
                    // The processed PostFbcParameters are written and committed before the result
                    // is marked successful.
                    await WriteValuesAsync().ConfigureAwait(false);
                    result.Successful = true;
                    Logger.Info("Module results processed ({0})", timer.Elapsed);
                }
                else
                {
                    Logger.Info("Failed to process module results, retrying");
                    
                    // The retry's result replaces the local one, including its diagnostics. The
                    // noise-generator level recorded above stays only on the discarded object.
                    result = await Retry.ExecuteAndRetryOnErrorAsync(RetryAdapter, cancellationToken).ConfigureAwait(false);
                    
                    if (!result.Successful)
                    {
                        Logger.Info("All attempts to process module results failed; resetting parameters to original values");
                        // Restores the captured values without committing; the commit at the end
                        // of this block sends them together with any reset defaults.
                        ParameterAccess.WriteValues(new DigitalInstrumentValues(Serializer.GetParameterValues(InitialParameters)), MirroredParameterOption.DoNotApply, false);
                        if (isInitialEntryToExecute)
                        {
                            // Passing true marks FBCInitAttempted where that parameter exists.
                            // commitChanges is false so the single commit below covers it.
                            await ResetAllFeedbackCancellationParameters(true, false).ConfigureAwait(false);
                        }

                        await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
                    }
                }

                // Runs after both success and failure. It is skipped only when an exception leaves
                // the try block first.
                await CalculateDigitalGainAsync(result.FBCDiagnosticData).ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, failure, cancellation and exceptions, so mute, DSP,
                // fitting-session and noise-generator changes are undone in every case.
                await ExecuteCancelActions().ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Each action is awaited in turn. A failing action is logged and skipped so the remaining
        /// ones still run; for example, the fitting session is deactivated before the device is
        /// unmuted.
        /// </summary>
        protected virtual async Task ExecuteCancelActions()
        {
            foreach (var cancelAction in CancelActions)
            {
                try
                {
                    await cancelAction.Invoke().ConfigureAwait(false);
                }
                catch
                {
                    Logger.Info("Feedback Cancellation action failed");
                }
            }

            // Cleared so the next run cannot replay undo actions registered by this one.
            CancelActions.Clear();
        }

        /// <summary>
        /// Resets per-run state only on an initial entry, so a re-entry keeps the retry adapter's
        /// SecondAttempt and the noise generator's captured level.
        /// </summary>
        protected void PerformObjectInitialization(bool isInitialEntryToExecute)
        {
            if (!isInitialEntryToExecute)
            {
                return;
            }

            RetryAdapter.SecondAttempt = false;
            NoiseGeneratorLevelAccess?.ResetInitialization();
        }

        /// <summary>
        /// Overridable so derived classes can change what is written after successful processing.
        /// </summary>
        protected virtual async Task WriteValuesAsync()
        {
            ParameterAccess.WriteValues(new DigitalInstrumentValues(Serializer.GetParameterValues(PostFbcParameters)), MirroredParameterOption.DoNotApply, false);
            await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
        }

        protected void FireProgressChanged(FeedbackCancellationProgressEventArgs ea)
        {
            ProgressChanged?.Invoke(this, ea);
        }

        /// <summary>
        /// Refreshes the device values behind PostFbcParameters and deserializes them into it.
        /// ReadCalculationResult then builds the gain inputs from its adapter.
        /// </summary>
        protected virtual async Task<MaxStableGainInputs> RetreiveFeebackCancellationResultsAsync()
        {
            FireProgressChanged(new FeedbackCancellationProgressEventArgs(FBCInitProgressID.ReadingFBCInitResults));

            var parameters = await ParameterAccess.RefreshCachedValuesAsync(Serializer.ParameterAssociations(PostFbcParameters).AsList()).ConfigureAwait(false);

            Serializer.DeserializeParametersInto(parameters.ToDictionary(pd => pd.Key, pd => pd.Value), PostFbcParameters);

            return ReadCalculationResult.exec(ReadCalculationResultAdapter);
        }

        /// <summary>
        /// Helper for derived classes; the run itself goes through RunModuleOnDeviceAsync in
        /// ExecuteFeedbackCancellationAsync.
        /// </summary>
        protected Task UploadModuleAsync()
        {
            return _moduleProcessor.UploadModuleAsync();
        }

        protected Task ExecuteModuleAsync()
        {
            return _moduleProcessor.ExecuteModuleAsync(ExecuteSubprogramTime);
        }

        #region Initialization

        /// <summary>
        /// The steps run in a fixed order: fitting session, mute, memory refresh, DSP stop, noise
        /// generator, then the parameter capture.
        /// </summary>
        protected async Task CaptureInitialValuesAsync()
        {
            FireProgressChanged(new FeedbackCancellationProgressEventArgs(FBCInitProgressID.InitializingAid));
            // The session is switched only when it differs from the required one. An unsupported
            // type throws before any undo action for it is queued.
            if (SetFittingSessionStatusCommand.FittingSessionType != _fittingSessionType)
            {
                if (!SetFittingSessionStatusCommand.IsFittingSessionTypeSupported(_fittingSessionType))
                {
                    throw new InvalidOperationException($"FittingSessionType {_fittingSessionType} is not supported.");
                }

                // Queued before the switch is awaited, so a failure during the switch still leads
                // to a deactivation attempt in the finally block.
                CancelActions.Add(() => SetFittingSessionStatusCommand.DeactivateFittingSessionAsync());
                await SetFittingSessionStatusCommand.SetFittingSessionAsync(_fittingSessionType).ConfigureAwait(false);
            }

            var isMuted = await _isMutedStatusToggle.IsMutedAsync().ConfigureAwait(false);
            if (!isMuted)
            {
                Logger.Debug("Muting device");
                CancelActions.Add(() => _isMutedStatusToggle.SetMuteStatusAsync(false));
                await _isMutedStatusToggle.SetMuteStatusAsync(true).ConfigureAwait(false);
            }

            Logger.Debug("Reloading memory 1 on device");
            // Runs on every capture and queues no undo action.
            await LegacyRefreshMemoryCommand.RefreshMemoryAsync(0).ConfigureAwait(false);

            if (_isDspRunningStatusToggle.IsDspRunning)
            {
                Logger.Debug("Turning off DSP");
                CancelActions.Add(() => _isDspRunningStatusToggle.EnableProcessingAsync());
                await _isDspRunningStatusToggle.DisableProcessingAsync().ConfigureAwait(false);
            }

            if (NoiseGeneratorLevelAccess != null)
            {
                // Initialization from the device happens only once until
                // PerformObjectInitialization resets it. The reset-to-initial undo action is still
                // queued on every run.
                if (!NoiseGeneratorLevelAccess.IsInitialized)
                {
                    await NoiseGeneratorLevelAccess.InitializeFromAidAsync().ConfigureAwait(false);
                }

                CancelActions.Add(() => NoiseGeneratorLevelAccess.ResetAidToInitialValueAsync());
            }

            DigitalInstrumentValues parameters;
            // A retry refreshes the cached values, while the first attempt reads them through
            // ReadValuesAsync.
            if (SecondAttempt)
            {
                parameters = await ParameterAccess.RefreshCachedValuesAsync(Serializer.ParameterAssociations(InitialParameters).AsList()).ConfigureAwait(false);
            }
            else
            {
                parameters = await ParameterAccess.ReadValuesAsync(Serializer.ParameterAssociations(InitialParameters)).ConfigureAwait(false);
            }

            Logger.Debug("Capturing initial values of parameters");

            // Separate dictionaries are built for each container, so InitialParameters and
            // PostFbcParameters start with the same values.
            Serializer.DeserializeParametersInto(parameters.ToDictionary(pd => pd.Key, pd => pd.Value), InitialParameters);
            Serializer.DeserializeParametersInto(parameters.ToDictionary(pd => pd.Key, pd => pd.Value), PostFbcParameters);
        }

        #endregion

        /// <summary>
        /// The result has three states: NA when the device lacks FBCInitializationComplete,
        /// NotInitialized when it reads false, and Initialized otherwise.
        /// </summary>
        public FeedbackCancellationInitialized Initialized
        {
            get
            {
                var isFBCInitComplete = new ParameterIdentifier("FBCInitializationComplete");

                if (!ParameterAccess.Contains(isFBCInitComplete)) return FeedbackCancellationInitialized.NA;
                if (!ParameterAccess.ReadValue<bool>(isFBCInitComplete)) return FeedbackCancellationInitialized.NotInitialized;

                return FeedbackCancellationInitialized.Initialized;
            }
        }

        /// <summary>
        /// Writes the device defaults for the max-stable-gain identifiers and returns those same
        /// values. Nothing reaches the device until the caller commits when commitChanges is false.
        /// </summary>
        public virtual async Task<DigitalInstrumentValues> ResetMaxStableGainParametersAsync(bool commitChanges = true)
        {
            var defaultValues = ParameterAccess.GetDefaultValuesFor(GetMaxStableGainParameterIdentifiers());

            ParameterAccess.WriteValues(defaultValues, MirroredParameterOption.DoNotApply);

            if (commitChanges)
            {
                await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
            }

            return defaultValues;
        }

        /// <summary>
        /// Overridable so derived classes can change which max-stable-gain parameters are reset.
        /// </summary>
        protected virtual ParameterIdentifier[] GetMaxStableGainParameterIdentifiers()
        {
            return new[]
            {
                new ParameterIdentifier("FBCMSGDirOff"),
                new ParameterIdentifier("FBCMSGDirOn"),
                new ParameterIdentifier("FBCMSGOmniOn"),
                new ParameterIdentifier("FBCMSGOmniOff")
            };
        }

        /// <summary>
        /// Resets three groups in order: initialization and bulk delay, then static filters, then
        /// max stable gain. Only the max-stable-gain defaults are returned.
        /// </summary>
        public virtual async Task<DigitalInstrumentValues> ResetAllFeedbackCancellationParameters(bool feedbackCancellationAttempted, bool commitChanges = true)
        {
            await ResetInitializationAndBulkDelayParametersAsync(feedbackCancellationAttempted, commitChanges).ConfigureAwait(false);

            await ResetStaticFiltersAsync(commitChanges).ConfigureAwait(false);

            var defaultValues = await ResetMaxStableGainParametersAsync(commitChanges).ConfigureAwait(false);
            return defaultValues;
        }

        /// <summary>
        /// Writes the device defaults for the static filter and filter delay parameters.
        /// </summary>
        public virtual async Task ResetStaticFiltersAsync(bool commitChanges = true)
        {
            var defaultValues = ParameterAccess.GetDefaultValuesFor(new[]
            {
                new ParameterIdentifier("CalDirFBCStaticFilter"),
                new ParameterIdentifier("CalFBCFilterDelay"),
                new ParameterIdentifier("CalFBCStaticFilter")
            });

            ParameterAccess.WriteValues(defaultValues, MirroredParameterOption.DoNotApply);

            if (commitChanges)
            {
                await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only parameters the device exposes are written. For example, a device lacking
        /// FBCInFieldBulkDelayComplete still gets the other available entries.
        /// </summary>
        public virtual async Task ResetInitializationAndBulkDelayParametersAsync(bool feedbackCancellationAttempted, bool commitChanges = true)
        {
            
            var defaultValues = new DigitalInstrumentValues();
            var availablePIDs = ParameterAccess.AvailableSimpleParameterNames;

            if (availablePIDs.Contains(new ParameterIdentifier("FBCInitAttempted")))
                defaultValues.Add(new ParameterIdentifier("FBCInitAttempted"), feedbackCancellationAttempted);
            if (availablePIDs.Contains(new ParameterIdentifier("FBCInitializationComplete")))
                defaultValues.Add(new ParameterIdentifier("FBCInitializationComplete"), false);
            if (availablePIDs.Contains(new ParameterIdentifier("FBCInFieldBulkDelayComplete")))
                defaultValues.Add(new ParameterIdentifier("FBCInFieldBulkDelayComplete"), false);
            if (availablePIDs.Contains(new ParameterIdentifier("FeedbackCancellerAutoDelayEnable")))
                defaultValues.Add(new ParameterIdentifier("FeedbackCancellerAutoDelayEnable"), true);

            if (availablePIDs.Contains(new ParameterIdentifier("CalFBCBulkDelayPrevMean")))
                defaultValues.Add(new ParameterIdentifier("CalFBCBulkDelayPrevMean"), 0);

            if (availablePIDs.Contains(new ParameterIdentifier("CalFBCBulkDelayCurrentMean")))
                defaultValues.Add(new ParameterIdentifier("CalFBCBulkDelayCurrentMean"), 0);

            if (availablePIDs.Contains(new ParameterIdentifier("CalFBCBulkDelayInFieldCount")))
                defaultValues.Add(new ParameterIdentifier("CalFBCBulkDelayInFieldCount"), 0);

            if (availablePIDs.Contains(new ParameterIdentifier("CalFBCBulkDelayOverallInFieldCount")))
                defaultValues.Add(new ParameterIdentifier("CalFBCBulkDelayOverallInFieldCount"), 0);

            // With commitChanges false, these values wait for a later CommitWritesAsync.
            ParameterAccess.WriteValues(defaultValues, MirroredParameterOption.DoNotApply);

            if (commitChanges)
            {
                await ParameterAccess.CommitWritesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// For each preset memory, the result adds up volume-control gain, gain at the expansion
        /// threshold, three shaping lists and fixed offsets across 16 bands.
        /// </summary>
        protected virtual async Task CalculateDigitalGainAsync(IFBCDiagnosticData diagnostics)
        {
            if (VolumeControlGain == null)
            {
                return;
            }

            try
            {
                // Every available preset gets a 16-element array, matching the band loop below.
                var digitalGain = new Dictionary<int, double[]>(ParameterAccess.AvailablePresetIndices.Count);
                foreach (var preset in ParameterAccess.AvailablePresetIndices)
                {
                    digitalGain.Add(preset, new double[16]);
                }

                var vcPositionByMemory = new Dictionary<int, int>(digitalGain.Count); 
                var vcGainByMemory = new Dictionary<int, double>(digitalGain.Count); 
                var gainAtExpansionByMemory = new Dictionary<int, List<double>>(digitalGain.Count);

                var taperType = VolumeControlGainTaperType.Log;

                // A scalar VolumeControlType is read as a bool. A multi-element one is read as a
                // list, and only its first element sets the taper.
                if (ParameterAccess.ElementCount(new ParameterIdentifier("VolumeControlType")) < 2)
                {
                    var isLog = await ParameterAccess.ReadValueAsync<bool>(new ParameterIdentifier("VolumeControlType")).ConfigureAwait(false);
                    taperType = (isLog) ? VolumeControlGainTaperType.Log : VolumeControlGainTaperType.Linear;
                }
                else
                {
                    var isLog = await ParameterAccess.ReadValueAsync<List<bool>>(new ParameterIdentifier("VolumeControlType")).ConfigureAwait(false);
                    taperType = (isLog[0]) ? VolumeControlGainTaperType.Log : VolumeControlGainTaperType.Linear;
                }

                // The constant is indexed by taper and each memory's volume-control position,
                // giving one gain per memory.
                var gain = VolumeControlGain.GetConstant<IVolumeControlGain>(ConstantTargets.TI);

                foreach (var mem in ParameterAccess.AvailablePresetIndices)
                {
                    var vp = await ParameterAccess.ReadValueAsync<int>(new ParameterIdentifier("VolumeControlPosition", mem)).ConfigureAwait(false);
                    vcPositionByMemory.Add(mem, vp);
                    vcGainByMemory.Add(mem, gain[taperType, vcPositionByMemory[mem]]);

                    var gae = await ParameterAccess.ReadValueAsync<List<double>>(new ParameterIdentifier("GainAtExpansionThreshold", mem)).ConfigureAwait(false);
                    gainAtExpansionByMemory.Add(mem, gae);
                }

                var manualResponseShaping = await ParameterAccess.ReadValueAsync<List<double>>(new ParameterIdentifier("CalManualCalGainAdjustment")).ConfigureAwait(false);
                var responseShaping = await ParameterAccess.ReadValueAsync<List<double>>(new ParameterIdentifier("CalInsertionGainCorrection")).ConfigureAwait(false);
                var postProcessorShaping = await ParameterAccess.ReadValueAsync<List<double>>(new ParameterIdentifier("CalAcousticDamperShaping")).ConfigureAwait(false);

                // Fixed per-band values added to every memory; the array must keep 16 entries to
                // match the band loop.
                double[] acousticDamperShaping = { -0.7297, -0.7066, -0.6836, -0.7268, -0.7529, -0.7198, -0.6870, -0.6942, -0.7137,
                                               -0.7330, -0.7246, -0.7112, -0.7039, -0.7179, -0.7603, -2.1577 };

                foreach (var mem in ParameterAccess.AvailablePresetIndices)
                {
                    for (var i = 0; i < 16; ++i)
                    {
                        // For example, a memory with volume gain -10, expansion gain 20 and zero
                        // shaping gets 20 - 10 - 0.7297 = 9.2703 in band 0.
                        digitalGain[mem][i] = vcGainByMemory[mem] + gainAtExpansionByMemory[mem][i] + manualResponseShaping[i] + responseShaping[i] + postProcessorShaping[i] + acousticDamperShaping[i];
                    }
                }

                // The entry is added only if every read succeeds. A missing parameter or a list
                // shorter than 16 throws, and the catch leaves diagnostics without it.
                diagnostics.Data[FeedbackCancellationDiagnosticType.DigitalGainPerMemory] = digitalGain;
            }
            catch
            {
                /* ignore */
            }
        }

        /// <summary>
        /// Reports progress, then runs the module for ExecuteSubprogramTime through the module
        /// processor.
        /// </summary>
        private async Task ExecuteFeedbackCancellationAsync()
        {
            FireProgressChanged(new FeedbackCancellationProgressEventArgs(FBCInitProgressID.PerformingFBCInitialization));
            await _moduleProcessor.RunModuleOnDeviceAsync(ExecuteSubprogramTime).ConfigureAwait(false);
        }
    }
}
