/*
 * Keeps the real-ear measurement (REM) data for one bound fitting instrument. It writes measured
 * unaided gain and model error onto the instrument's auto-REM sub-feature and re-runs target
 * matching after each change. Targets come from the REM tool's input levels and curves when a
 * tracker exists. BindToInstrument must run first, then InitializeTracker; the measurement steps
 * then fill the tracker, and CacheAutoRealEarMeasurementData pushes snapshots keyed by undo/redo
 * sync id onto three active stacks. Undo manager events move entries between the active and
 * inactive stacks, so the Get methods return the snapshot for the current undo position.
 * Prior-visit data is found by matching a hash of model error and REUG.
 */
namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using ProFit.DataTracking.DataTrackingObjects;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.EAModel;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
    using PRINOZO.VirtualFitting.HearingAid;
    using PRINOZO.VirtualFitting.Services.MeasuredRealEar;
    using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
    using ProFit.Framework.Components;
    using ProFit.OfficeSystem;

    /// <summary>
    /// Subscribes to the global undo manager in its constructor, so Dispose must be called to
    /// release those handlers. Every log line and graph file name is keyed by _instrument.Side, so
    /// one instance works for one instrument side.
    /// </summary>
    public class AutoRealEarMeasurementDataManager : ITargetCurveProvider, IDisposable
    {
        /// <summary>
        /// Stays null until InitializeTracker runs. ProcessAndSaveRealEarUnaidedGain, the
        /// model-error methods and the Save/Clear measurement methods use it without a null check,
        /// so InitializeTracker must come first.
        /// </summary>
        private AutoRealEarMeasurementTracker Tracker { get; set; }
        private IFittingInstrument _instrument;
        private IAutoRealEarMeasurementSubFeature _autoRealEarMeasurementSubFeature;
        /// <summary>
        /// The sync id seen on top of the redo stack at the last stack-changed event. The handler
        /// compares against it so that a repeated event with an unchanged top does not swap entries
        /// a second time.
        /// </summary>
        private Guid? _previousRedoSynchronizationId;
        private Guid? _previousUndoSynchronizationId;
        /// <summary>
        /// Holds only ids passed to CacheAutoRealEarMeasurementData. Undo or redo of any other step
        /// leaves the REM stacks alone.
        /// </summary>
        private readonly HashSet<Guid> _remRelatedUndoRedoSynchronizationIds = new HashSet<Guid>();
        private readonly ProFit.Framework.Components.IBasicLog _logger;
        /// <summary>
        /// The active stacks hold snapshots for undo steps that are currently applied, with the
        /// newest on top; the Get methods read only the top. The matching inactive stacks hold
        /// snapshots moved off by undo until redo brings them back or the redo history is cleared.
        /// </summary>
        private readonly Stack<(Guid SynchronizationId, AutoRealEarMeasurementData MeasurementData)> _activeDataTrackingAutoRealEarMeasurementData =
            new Stack<(Guid, AutoRealEarMeasurementData)>();
        private readonly Stack<(Guid SynchronizationId, AutoRealEarMeasurementData MeasurementData)> _inactiveDataTrackingAutoRealEarMeasurementData =
            new Stack<(Guid, AutoRealEarMeasurementData)>();
        /// <summary>
        /// Technical Toolbox snapshots, kept in step with the other two pairs by the same StackSwap
        /// calls in the undo handler.
        /// </summary>
        private readonly Stack<(Guid SynchronizationId, Dictionary<string, Spectrum> MeasurementData)> _activeTechnicalToolboxAutoRealEarMeasurementData =
            new Stack<(Guid, Dictionary<string, Spectrum>)>();
        private readonly Stack<(Guid SynchronizationId, Dictionary<string, Spectrum> MeasurementData)> _inactiveTechnicalToolboxAutoRealEarMeasurementData =
            new Stack<(Guid, Dictionary<string, Spectrum>)>();
        /// <summary>
        /// Office System snapshots. Apart from undo-step entries, InitializeRetrieved can push one
        /// entry with Guid.Empty for a retrieved session's stored REM model.
        /// </summary>
        private readonly Stack<(Guid SynchronizationId, RemTargetMatchModel MeasurementData)> _activeOfficeSystemAutoRealEarMeasurementData =
            new Stack<(Guid, RemTargetMatchModel)>();
        private readonly Stack<(Guid SynchronizationId, RemTargetMatchModel MeasurementData)> _inactiveOfficeSystemAutoRealEarMeasurementData =
            new Stack<(Guid, RemTargetMatchModel)>();
        /// <summary>
        /// Created only when BindToInstrument finds the sub-feature, and disposed in Dispose.
        /// </summary>
        private RemUndoItem _undoItem;
        private SpectrumDefinition _thirdOctaveFrequencies;
        private SpectrumDefinition ThirdOctaveFrequencies
        {
            get
            {
                // Third-octave centre frequencies strictly between 99 and 10001, so bands from 100
                // Hz up to 10000 Hz. This gives the definition of the spectrum stored when a
                // measurement setter receives null.
                return ThreadSafe.LazyInit(ref this._thirdOctaveFrequencies, () => new SpectrumDefinition(SpectrumDefinition.ThirdOctave.Frequencies.Where(f => f > 99 && f < 10001)));
            }
        }
        private IMeasuredRealEarService _measuredRealEarService;
        private IMeasuredRealEarService MeasuredRealEarService
        {
            get
            {
                // Resolved from the bound instrument's virtual hearing aid on first use, so
                // BindToInstrument must run before it is read.
                return ThreadSafe.LazyInit(ref this._measuredRealEarService, () => this._instrument?.VirtualHearingAid?.GetComponent<IMeasuredRealEarService>());
            }
        }
    
        /// <summary>
        /// The getter returns null when no sub-feature is bound. The setter is a silent no-op
        /// without a sub-feature and then raises no event. A null value stores a new spectrum over
        /// ThirdOctaveFrequencies and clears the use flag, so the measurement is switched off
        /// rather than nulled. A non-null value is stored and the flag is set. Either way
        /// IsMeasuredRealEarActiveChanged fires.
        /// </summary>
        public Spectrum MeasuredREUG {
            get
            {
                return this._autoRealEarMeasurementSubFeature?.MeasuredRealEarUnaidedGain;
            }
            
            set
            {
                if (this._autoRealEarMeasurementSubFeature == null)
                {                    
                    return;
                }
    
                this._autoRealEarMeasurementSubFeature.MeasuredRealEarUnaidedGain = value ?? new Spectrum(this.ThirdOctaveFrequencies);
                this._autoRealEarMeasurementSubFeature.UseMeasuredRealEarUnaidedGain = value != null;
                this.IsMeasuredRealEarActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    
        /// <summary>
        /// Follows the same pattern as MeasuredREUG for the model error: null stores a new
        /// third-octave spectrum and turns UseMeasuredModelError off, non-null turns it on, and the
        /// change event fires only when a sub-feature is bound.
        /// </summary>
        public Spectrum MeasuredModelError {
            get
            {
                return this._autoRealEarMeasurementSubFeature?.MeasuredModelError;
            }
                
            set
            {
                if (this._autoRealEarMeasurementSubFeature == null)
                {
                    return;
                }
    
                this._autoRealEarMeasurementSubFeature.MeasuredModelError = value ?? new Spectrum(this.ThirdOctaveFrequencies);
                this._autoRealEarMeasurementSubFeature.UseMeasuredModelError = value != null;
                this.IsMeasuredRealEarActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    
        /// <summary>
        /// True when either use flag is set on the sub-feature, and false when unbound. Most
        /// getters below are gated on it, so switching both measurements off hides cached snapshots
        /// without deleting them.
        /// </summary>
        public bool IsMeasuredRealEarActive
        {
            get
            {
                var isActive = false;
        
                if (this._autoRealEarMeasurementSubFeature != null)
                {
                    isActive = this._autoRealEarMeasurementSubFeature.UseMeasuredModelError || this._autoRealEarMeasurementSubFeature.UseMeasuredRealEarUnaidedGain;
                }
    
                return isActive;
            }
        }

        public event EventHandler IsMeasuredRealEarActiveChanged;

        /// <summary>
        /// One handler is attached to both the undo-changed and redo-changed events. Dispose
        /// detaches all three handlers.
        /// </summary>
        public AutoRealEarMeasurementDataManager()
        {
            this._logger = BasicLogManager.GetLogger(this.GetType());
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged += this.UndoMgr_UndoRedoStackChanged;
            GlobalFittingData.Instance.UndoMgr.RedoStackChanged += this.UndoMgr_UndoRedoStackChanged;
            GlobalFittingData.Instance.UndoMgr.RedoStackCleared += this.UndoMgr_RedoStackCleared;
        }

        /// <summary>
        /// A null instrument, or one without the feature, leaves the sub-feature null. The
        /// model-changed subscription and the undo item are then skipped, and the measurement
        /// setters become no-ops.
        /// </summary>
        public void BindToInstrument(IFittingInstrument instrument)
        {
            this._instrument = instrument;
            this._autoRealEarMeasurementSubFeature = this._instrument?.VirtualHearingAid
                ?.GetComponent<IMeasuredRealEarDataFeature>()
                ?.AutoRealEarMeasurementSubFeature;

            if (this._autoRealEarMeasurementSubFeature != null)
            {
                this._autoRealEarMeasurementSubFeature.ModelChanged += this.MeasuredRealEarDataFeature_ModelChanged;
                this._undoItem = new RemUndoItem(this);
            }
        }

        /// <summary>
        /// Forwards every sub-feature model change as an active-state change, so listeners read
        /// IsMeasuredRealEarActive again.
        /// </summary>
        private void MeasuredRealEarDataFeature_ModelChanged(object sender, ModelChangedEventArgs e) => this.IsMeasuredRealEarActiveChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Target and TargetCurvesForDisplay memoize their results. Call this after the tracker or
        /// the instrument's targets change; ProcessAndSaveRealEarUnaidedGain and
        /// SaveMeasuredModelError call it after target matching so the next Target read is rebuilt.
        /// </summary>
        public void ClearCachedTarget()
        {
            this._cachedTarget = null;
            this._cachedTargetCurves = null;
        }

        /// <summary>
        /// Needs both REM active and at least one Technical Toolbox snapshot on the active stack.
        /// </summary>
        public bool HasRelevantTechnicalToolboxAutoRealEarMeasurementData => this.IsMeasuredRealEarActive && this._activeTechnicalToolboxAutoRealEarMeasurementData.Count != 0;

        private ITarget _cachedTarget;
        /// <summary>
        /// Without a tracker this is the instrument's own target. With one, the target is computed
        /// for the current preset at the tool's quiet, average and loud input levels, using the
        /// instrument's coupler, level unit and stimulus. The result is cached until
        /// ClearCachedTarget.
        /// </summary>
        public ITarget Target
        {
            get
            {
                if (this._cachedTarget != null)
                {
                    return this._cachedTarget;
                }

                this._cachedTarget = this.Tracker == null
                    ? this._instrument.Target
                    : this._instrument.GetTarget(
                        this._instrument.CurrentPresetIndex,
                        this.Tracker.ToolInputLevels[InputLevelCategory.Quiet],
                        this.Tracker.ToolInputLevels[InputLevelCategory.Average],
                        this.Tracker.ToolInputLevels[InputLevelCategory.Loud],
                        200,
                        this._instrument.ModelAndTargetParameters.Coupler,
                        this._instrument.ModelAndTargetParameters.LevelUnit,
                        this._instrument.ModelAndTargetParameters.InputStimulus);

                // The high-vocal-effort loud adjustment replaces the cached value, so later reads
                // return the adjusted target without applying it again.
                if (this.Tracker?.ToolUsesHighVocalEffortForLoudInput ?? false)
                {
                    this.LogMessage($"REM system ({this.Tracker.Tool}) uses high vocal effort at loud levels; adjusting Loud target for {this._instrument.Side} side...");
                    this._cachedTarget = this._cachedTarget.GetTargetWithHighVocalEffortForLoudInput();
                }

                return this._cachedTarget;
            }
        }

        private Dictionary<InputLevelCategory, SortedList<int, double>> _cachedTargetCurves;
        /// <summary>
        /// Builds display spectra from Target, using the instrument's open-ear setting. Each level
        /// category the tool supplies then overwrites its entry. For example, if the tool gives
        /// only an Average curve, Quiet and Loud stay as computed from Target. The cached
        /// dictionary itself is returned.
        /// </summary>
        public Dictionary<InputLevelCategory, SortedList<int, double>> TargetCurvesForDisplay
        {
            get
            {
                if (this._cachedTargetCurves != null)
                {
                    return this._cachedTargetCurves;
                }

                this._cachedTargetCurves = CommonFittingDataFunctions.GetDisplaySpectrumsFromTarget(this.Target, this._instrument.AcousticOptionSideManager.IsOpenEar);

                if (this.Tracker != null)
                {
                    foreach (var kvp in this.Tracker.ToolTargetCurves)
                    {
                        this._cachedTargetCurves[kvp.Key] = kvp.Value;
                    }
                }

                return this._cachedTargetCurves;
            }
        }

        /// <summary>
        /// Set only when CachePriorVisitIfApplicable finds a hash match. Once it is non-null,
        /// Initialize and InitializeRetrieved return early, so the search runs at most once per
        /// match.
        /// </summary>
        private IOfficeSystemFittingSession PreviousOfficeSystemFittingSession { get; set; }
        private RemTargetMatchModel _previousRealEarMeasurementModel;
        /// <summary>
        /// Reads the matched session's REM item for this side once and caches the deserialized
        /// model. Returns null while no prior session is set.
        /// </summary>
        private RemTargetMatchModel PreviousRealEarMeasurementDataModel
        {
            get
            {
                if (this.PreviousOfficeSystemFittingSession == null)
                {
                    return null;
                }

                if (this._previousRealEarMeasurementModel == null)
                {
                    this.LogMessage($"{nameof(PreviousRealEarMeasurementDataModel)} loading previous REM data model ({this._instrument.Side}).");

                    this._previousRealEarMeasurementModel = this.PreviousOfficeSystemFittingSession.RealEarMeasurements[this._instrument.Side].GetData<RemTargetMatchModel>();
                }

                return this._previousRealEarMeasurementModel;
            }
        }

        /// <summary>
        /// Recomputed on every read from the current model error and REUG. It ties prior visits and
        /// temp graph file names to the measured data, so any change to either spectrum changes the
        /// hash.
        /// </summary>
        private string RealEarUnaidedGainAndModelErrorHash
        {
            get
            {
                return AutoRealEarHash.ComputeHashV1(this.MeasuredModelError, this.MeasuredREUG);
            }
        }
    
        /// <summary>
        /// Searches prior visits only when an instrument is bound, REM is active, no
        /// current-session Office System snapshot exists and no prior visit is cached yet. No
        /// timestamp filter is passed, so sessions of any creation date qualify.
        /// </summary>
        public void Initialize(FittingSessionType fittingSessionType)
        {
            if (this._instrument == null ||
                !this.IsMeasuredRealEarActive ||
                (this._activeOfficeSystemAutoRealEarMeasurementData.Count != 0) ||
                (this.PreviousOfficeSystemFittingSession != null))
            {
                return;
            }

            this.CachePriorVisitIfApplicable(fittingSessionType.IsOrWasSimulation());
        }

        /// <summary>
        /// A retrieved session that itself stores REM data for this side takes priority. Its model
        /// is pushed with Guid.Empty as the sync id and no search runs. That id is not added to the
        /// REM-related id set. Otherwise only sessions created before this session are searched.
        /// </summary>
        public void InitializeRetrieved(IOfficeSystemFittingSession thisSession)
        {
            if (this._instrument == null ||
                !this.IsMeasuredRealEarActive ||
                (this.PreviousOfficeSystemFittingSession != null))
            {
                return;
            }

            if (thisSession.RealEarMeasurements?[this._instrument.Side] != null)
            {
                this._activeOfficeSystemAutoRealEarMeasurementData.Push((Guid.Empty, thisSession.RealEarMeasurements[this._instrument.Side].GetData<RemTargetMatchModel>()));
                return;
            }

            this.CachePriorVisitIfApplicable(thisSession.IsSimulation, thisSession.CreateDateUtc);
        }

        /// <summary>
        /// No exception leaves this method. A failure on one session is logged as a warning and
        /// that session is skipped, while a failure of the whole search is logged as an error. The
        /// first session whose stored hash matches wins, in the order the client lists its
        /// sessions.
        /// </summary>
        private void CachePriorVisitIfApplicable(bool isOrWasSimulation, DateTime? sessionTimestampFilter = null)
        {
            if (OfficeSystemRoot.Instance.CurrentClient == null)
            {
                this.LogMessage("Current office system client is null. Skipping search for REM data from prior visit.");
                return;
            }

            try
            {
                this.LogMessage("Start search for REM data from prior visit...");
                this.LogMessage($"Search parameters: {nameof(isOrWasSimulation)}={isOrWasSimulation}, {nameof(sessionTimestampFilter)}={sessionTimestampFilter}");
                this.LogMessage("Hash: " + this.RealEarUnaidedGainAndModelErrorHash);

                // Where is evaluated lazily, so the predicate runs once for the Count() in the log
                // line and again in the foreach.
                var matchingFittingSessions = OfficeSystemRoot.Instance.CurrentClient.FittingSessions.Where(
                    s =>
                    {
                        // A session with no REM collection or no entry for this side yields a null
                        // SubType. Null is not equal to Unknown, so such sessions are excluded.
                        // The timestamp test is strict: a session created exactly at the filter
                        // time is left out.
                        if (s.RealEarMeasurements?[this._instrument.Side]?.SubType == OfficeSystemMeasurementSubType.Unknown &&
                            s.CreateDateUtc < (sessionTimestampFilter ?? DateTime.MaxValue))
                        {
                            return s.IsSimulation == isOrWasSimulation;
                        }

                        return false;
                    });

                this.LogMessage($"Found {matchingFittingSessions.Count()} prior visits with REM data.");

                string hashStr = null;
                foreach (var priorVisit in matchingFittingSessions)
                {
                    // The "O" format writes the round-trip ISO 8601 timestamp, used only to tell
                    // sessions apart in log lines.
                    var priorVisitDescription = priorVisit?.CreateDateUtc.ToString("O");
                    
                    try
                    {
                        // The stored "Hash" string must equal the recomputed hash under ordinal
                        // comparison, so any difference in case or content counts as a mismatch.
                        if (priorVisit.RealEarMeasurements[this._instrument.Side].TryGetJsonValue<string>("Hash", out hashStr))
                        {
                            if (string.Equals(hashStr, this.RealEarUnaidedGainAndModelErrorHash, StringComparison.Ordinal))
                            {
                                this.LogMessage($"FOUND IT! Caching prior visit ({priorVisitDescription}) with hash: {hashStr}");
                                this.PreviousOfficeSystemFittingSession = priorVisit;
                                break;
                            }
                            else
                            {
                                this.LogMessage($"Ignoring prior visit ({priorVisitDescription}) with hash: {hashStr}");
                            }
                        }
                        else
                        {
                            this.LogMessage($"Failed to read hash from REM item ({priorVisitDescription}).");
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.Warn($"Unexpected error deserializing REM data ({priorVisitDescription}) ({this._instrument.Side}).", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.Error($"Unexpected error occurred while searching for REM data ({this._instrument.Side})", ex);
            }

            this.LogMessage("End search for REM data from prior visit.");
        }

        /// <summary>
        /// Every step that changes measured REUG or model error calls this, so the fitting is
        /// re-matched against targets that include the new data.
        /// </summary>
        public void ExecuteTargetMatch()
        {
            this._instrument.BestFitter.TargetMatchAll(false, null);
        }

        /// <summary>
        /// Events fire only after the target match, so listeners see the re-matched fitting. The
        /// active and inactive snapshot stacks and the cached Target are left untouched. Requires a
        /// bound instrument.
        /// </summary>
        public void ClearAutoRealEarMeasurement()
        {
            this.LogMessage("Clearing Real Ear Measurements");
            this._autoRealEarMeasurementSubFeature?.ClearAllMeasuredData();
            this.LogMessage("Executing Target Match after clearing AutoREM data");

            this.ExecuteTargetMatch();
            this.AutoRealEarMeasurementCleared?.Invoke(this, new AutoRealEarMeasurementClearedEventArgs(this._instrument.Side.ToFittingSide()));
            this.IsMeasuredRealEarActiveChanged?.Invoke(this, EventArgs.Empty);
            this._instrument.ForceModelAndTargetsChangedEvent();
        }

        public event EventHandler<AutoRealEarMeasurementClearedEventArgs> AutoRealEarMeasurementCleared;

        /// <summary>
        /// Delegates directly to the lazily resolved service, so a bound instrument that provides
        /// the service is required.
        /// </summary>
        public bool IsMeasuredRealEarUnaidedGainWithinTolerance(Spectrum measuredValues)
        {
            return this.MeasuredRealEarService.IsMeasuredRealEarUnaidedGainWithinTolerance(measuredValues);
        }
        
        /// <summary>
        /// The average REUG for the formula is always computed, over the measured spectrum's
        /// frequencies or the default 100 to 10000 Hz third-octave bands. The raw and average
        /// values go to the tracker. The instrument then gets either the average, when nothing was
        /// measured, or the service-processed measurement. After the target match, the target cache
        /// is cleared, so the new Target and the stored REUG are snapshotted onto the tracker.
        /// </summary>
        public void ProcessAndSaveRealEarUnaidedGain(Spectrum measuredRealEarUnaidedGain = null)
        {
            Spectrum averageRealEarUnaidedGain = null;

            var realEarUnaidedGainAviewConversionService = this._instrument.VirtualHearingAid.GetComponent<IAcousticViewConversionService>();
            // Uses the same band range as ThirdOctaveFrequencies but builds a new definition
            // rather than reusing the cached one.
            var frequencies = measuredRealEarUnaidedGain?.Definition ??
                              new SpectrumDefinition(SpectrumDefinition.ThirdOctave.Frequencies.Where(f => f > 99 && f < 10001));

            averageRealEarUnaidedGain = realEarUnaidedGainAviewConversionService.GetAverageRealEarUnaidedGain(
                frequencies,
                this._instrument.ModelAndTargetParameters.FittingFormula);

            this.Tracker.RawRealEarUnaidedGain = measuredRealEarUnaidedGain; // Tracker is a cache, so store measured REUG whether it's null or not.
            this.Tracker.AverageRealEarUnaidedGain = averageRealEarUnaidedGain;

            this.LogMessage("Saving REUG into instrument.");
            if (measuredRealEarUnaidedGain == null)
            {
                this.LogMessage("REM tool did not measure REUG; storing average REUG.");
                // Goes through the MeasuredREUG setter, so the use flag follows whether the
                // average came back non-null.
                this.MeasuredREUG = averageRealEarUnaidedGain;
            }
            else
            {
                this.LogMessage("REM tool measured REUG; processing now...");
                this.MeasuredREUG = this.MeasuredRealEarService.ProcessMeasuredRealEarUnaidedGain(measuredRealEarUnaidedGain);
            }

            this.LogMessage("Executing Target match after calculating REUG");
            this.ExecuteTargetMatch();

            // Must follow ExecuteTargetMatch; otherwise PreRealEarAidedResponseTargets would hold
            // the target cached before the new REUG.
            this.ClearCachedTarget();
            this.Tracker.PreRealEarAidedResponseTargets = this.Target;
            this.Tracker.MeasuredAndSmoothedRealEarUnaidedGain = this.MeasuredREUG;
        }

        /// <summary>
        /// Does nothing when no model error is stored. Otherwise it switches the error off while
        /// keeping the spectrum, then forces the change event before the target match. It reads the
        /// sub-feature directly, so it needs a bound instrument.
        /// </summary>
        public void ClearMeasuredModelError()
        {
            if (this._autoRealEarMeasurementSubFeature.MeasuredModelError != null)
            {
                this._autoRealEarMeasurementSubFeature.UseMeasuredModelError = false;
                this.LogMessage("Set UseMeasuredModelError false on Model");

                this._instrument.ForceModelAndTargetsChangedEvent();

                this.LogMessage("Executing Target Match before re-running Aided-Step - Clear Prior Adjustment");
                this.ExecuteTargetMatch();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException without an Average entry. The given responses replace
        /// the pre-adjustment set and the post-adjustment set is emptied. The error is the measured
        /// average minus the reference, resampled onto the measured frequencies. For example, 30 dB
        /// measured against 27 dB in the reference at 1 kHz gives +3 dB. The result is kept only as
        /// the tracker's raw error until SaveMeasuredModelError applies it. Returns false when the
        /// service is unavailable.
        /// </summary>
        public bool IsMeasuredModelErrorWithinTolerance(IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>> measuredResponses)
        {
            if (!measuredResponses.ContainsKey(InputLevelCategory.Average))
            {
                this.LogMessage("Average Measured Response is null. Cannot Calculate Model Error");
                throw new InvalidOperationException("Average measured response is null (this should never happen); cannot calculate Model Error curve.");
            }

            this.LogMessage("Starting Calculations for Model Error");

            this.Tracker.PreAdjustmentResponseMeasurements.Clear();
            this.Tracker.PostAdjustmentResponseMeasurements.Clear();

            foreach (var kvp in measuredResponses)
            {
                this.Tracker.PreAdjustmentResponseMeasurements[kvp.Key] = kvp.Value;
            }

            var measuredModelResponse = AutoRealEarMeasurementTracker.GetSpectrum(measuredResponses[InputLevelCategory.Average].Curve);

            Spectrum toolModelResponse;
            // The tool's own Average target curve is preferred. The instrument's average output
            // spectrum from Target is used only when the tool supplied none.
            if (this.Tracker.ToolTargetCurves.TryGetValue(InputLevelCategory.Average, out var tmp2))
            {
                toolModelResponse = AutoRealEarMeasurementTracker.GetSpectrum(tmp2);
            }
            else
            {
                toolModelResponse = this.Target[InputLevelCategory.Average].GetOutputSpectrum();
            }

            // Resampling onto the measured definition lets the subtraction pair values frequency
            // by frequency.
            var resampledToolModelResponse = toolModelResponse.AdaptWithInterpolation(measuredModelResponse.Definition);

            var calculatedError = measuredModelResponse - resampledToolModelResponse;

            this.Tracker.RawMeasuredModelError = calculatedError;

            return this.MeasuredRealEarService?.IsModelErrorWithinTolerance(calculatedError) ?? false;
        }

        /// <summary>
        /// Applies the raw error from IsMeasuredModelErrorWithinTolerance. The tracker then
        /// receives the value as read back from the sub-feature, which is the third-octave
        /// placeholder if the raw error was null. The change event is forced before the target
        /// match. Only for the Genesis formula is the re-matched target snapshotted as post-aided
        /// targets.
        /// </summary>
        public void SaveMeasuredModelError()
        {
            this.MeasuredModelError = this.Tracker.RawMeasuredModelError;
            this.Tracker.MeasuredModelError = this.MeasuredModelError;

            this.LogMessage("Saved Calculated Error on Model");
            this._instrument.ForceModelAndTargetsChangedEvent();

            this.LogMessage("Executing Target Match after running Aided-Step - First Measurement");
            this.ExecuteTargetMatch();
            
            if (this._instrument.ModelAndTargetParameters.FittingFormula == FittingFormulaName.Genesis)
            {
                this.ClearCachedTarget();
                this.Tracker.PostRealEarAidedResponseTargets = this.Target;
            }
        }
        
        /// <summary>
        /// Merges by level category: categories missing from the input keep their earlier values.
        /// Speech regions are optional, but measuredResponses must be non-null because it is
        /// enumerated directly.
        /// </summary>
        public void SaveMeasurementDataAfterSecondMeasurement(IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>> measuredResponses, IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>> speechRegions)
        {
            foreach (var kvp in measuredResponses)
            {
                this.Tracker.PostAdjustmentResponseMeasurements[kvp.Key] = kvp.Value;
            }

            if (speechRegions != null)
            {
                foreach (var kvp in speechRegions)
                {
                    this.Tracker.PostAdjustmentSpeechRegions[kvp.Key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// A null measuredResponses returns before anything is stored, so speech regions passed
        /// with it are dropped too.
        /// </summary>
        public void SaveMeasurementDataAfterManualAdjustValidationMeasurement(IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>> measuredResponses, IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>> speechRegions)
        {
            if (measuredResponses == null)
            {
                return;
            }

            foreach (var kvp in measuredResponses)
            {
                this.Tracker.ManualAdjustValidationResponseMeasurements[kvp.Key] = kvp.Value;
            }

            if (speechRegions != null)
            {
                foreach (var kvp in speechRegions)
                {
                    this.Tracker.ManualAdjustSpeechRegions[kvp.Key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Clears only the manual-adjust validation data. Pre- and post-adjustment measurements
        /// stay on the tracker.
        /// </summary>
        public void ClearManualAdjustValidationData()
        {
            this.Tracker.ManualAdjustValidationResponseMeasurements.Clear();
            this.Tracker.ManualAdjustSpeechRegions.Clear();
        }

        /// <summary>
        /// Matches both the graph files and the legend files, since both names begin with
        /// AutoRealEarGraph.
        /// </summary>
        private const string SearchPattern = "AutoRealEarGraph*.png";

        /// <summary>
        /// Replaces any existing tracker, so Target is rebuilt from the new tool's levels after the
        /// cache clear. A fresh run stores the current Target as pre-REUG targets. A restore from a
        /// stored remDataModel stores it as post-aided targets instead. Requires a bound instrument
        /// for the open-ear setting.
        /// </summary>
        public void InitializeTracker(
            string toolName,
            ReadOnlyDictionary<InputLevelCategory, int> toolInputLevels,
            Dictionary<InputLevelCategory, SortedList<int, double>> toolTargets,
            bool usesHighVocalEffortForLoudInput,
            RemTargetMatchModel remDataModel = null)
        {
            this.Tracker = new AutoRealEarMeasurementTracker(toolName, toolInputLevels, toolTargets, usesHighVocalEffortForLoudInput, this._instrument.AcousticOptionSideManager.IsOpenEar, remDataModel);

            this.ClearCachedTarget();

            if (remDataModel == null)
            {
                this.Tracker.PreRealEarUnaidedGainTargets = this.Target; // need to cache these targets so that psuedo undo can be performed
            }
            else
            {
                this.Tracker.PostRealEarAidedResponseTargets = this.Target; // need to cache these targets so that psuedo undo can be performed
            }
        }

        /// <summary>
        /// Gets the Technical Toolbox AutoRealEar related data from an active sync-id, if one exists and REM data is active on the instrument.
        /// </summary>
        /// <returns>The Technical Toolbox model or a default value.</returns>
        public Dictionary<string, Spectrum> GetAutoRealEarMeasurementDataForTechnicalToolbox()
        {
            // Returns the stored dictionary instance from the top snapshot. When REM is inactive
            // or nothing is cached, a new empty dictionary is returned.
            if (this.IsMeasuredRealEarActive && this._activeTechnicalToolboxAutoRealEarMeasurementData.TryPeek(out var serializableData))
            {
                return serializableData.MeasurementData;
            }

            return new Dictionary<string, Spectrum>();
        }

        /// <summary>
        /// Gets the AutoRealEar related data from an undo or redo operation, if one exists and REM data is active on the instrument.
        /// </summary>
        /// <returns>The DataTracking model or null.</returns>
        public AutoRealEarMeasurementData? GetAutoRealEarMeasurementDataForDataTracking()
        {
            // Only the top entry counts; older entries stay on the stack so undo can expose them
            // again.
            if (this.IsMeasuredRealEarActive && this._activeDataTrackingAutoRealEarMeasurementData.TryPeek(out var serializableData))
            {
                return serializableData.MeasurementData;
            }

            return null;
        }

        /// <summary>
        /// Gets the data model used for saving the AutoRealEar information in Office System from an undo or redo operation, if one exists and REM data is active on the instrument.
        /// </summary>
        /// <returns>The Office System data model or null.</returns>
        public RemTargetMatchModel GetAutoRealEarMeasurementDataModelFromCurrentSession()
        {
            if (this.IsMeasuredRealEarActive && this._activeOfficeSystemAutoRealEarMeasurementData.TryPeek(out var serializableData))
            {
                return serializableData.MeasurementData;
            }

            return null;
        }

        /// <summary>
        /// Current-session data takes precedence. The prior visit's model is loaded only when no
        /// active Office System snapshot exists.
        /// </summary>
        public RemTargetMatchModel GetPreviousAutoRealEarMeasurementDataModel()
        {
            if (!this.IsMeasuredRealEarActive)
            {
                return null;
            }

            return this.GetAutoRealEarMeasurementDataModelFromCurrentSession() ?? this.PreviousRealEarMeasurementDataModel;
        }

        /// <summary>
        /// Both out paths are always assigned, even when false is returned. True requires REM to be
        /// active and, unless requireFilesExist is false, both files to exist in the temp folder.
        /// The paths embed the current hash, so a new measurement points them at different files.
        /// </summary>
        public bool TryGetGraphAndLegendPathsForCurrentInstrumentState(
            out string graphPath,
            out string graphLegendPath,
            bool requireFilesExist = true)
        {
            graphPath = this.GetAidedGraphPathForCurrentInstrumentState();
            graphLegendPath = this.GetAidedGraphLegendPathForCurrentInstrumentState();

            return this.IsMeasuredRealEarActive &&
                   (!requireFilesExist ||
                    (File.Exists(graphPath) && File.Exists(graphLegendPath)));
        }

        /// <summary>
        /// Skips when no tracker exists, and skips when the id is already on any active stack. A
        /// live instrument also gets a Data Tracking snapshot. Toolbox and Office System snapshots
        /// are pushed for every instrument source, so the active stacks can differ in length.
        /// StackSwap finds entries by id, so it still moves the right ones.
        /// </summary>
        public void CacheAutoRealEarMeasurementData(
            Guid undoRedoSynchronizationId,
            CurveSetModel<int, double> airConductionThresholdModel,
            UncomfortableLevelModel uncomfortableLevelModel)
        {
            if (this.Tracker == null) // it won't ever be necessary to cache these values if the tracker is null since we didn't open REM during this run of Proto
            {
                return;
            }

            if (this._activeDataTrackingAutoRealEarMeasurementData.Any(x => x.SynchronizationId == undoRedoSynchronizationId) ||
                this._activeTechnicalToolboxAutoRealEarMeasurementData.Any(x => x.SynchronizationId == undoRedoSynchronizationId) ||
                this._activeOfficeSystemAutoRealEarMeasurementData.Any(x => x.SynchronizationId == undoRedoSynchronizationId))
            {
                this.LogMessage($"Auto REM data for Undo/Redo Sync ID {undoRedoSynchronizationId} has already been cached; skipping duplicate caching.");
                return;
            }

            AutoRealEarMeasurementData dataTrackingModel;
            Dictionary<string, Spectrum> technicalToolboxModel;
            RemTargetMatchModel officeSystemModel;

            if (this._instrument.Source == FittingInstrumentSource.Live)
            {
                dataTrackingModel = this.Tracker.GetAutoRealEarMeasurementDataForDataTracking();
                this._activeDataTrackingAutoRealEarMeasurementData.Push((undoRedoSynchronizationId, dataTrackingModel));
            }

            technicalToolboxModel = this.Tracker.GetAutoRealEarMeasurementDataForTechnicalToolbox();
            this._activeTechnicalToolboxAutoRealEarMeasurementData.Push((undoRedoSynchronizationId, technicalToolboxModel));

            officeSystemModel = this.Tracker.GetAutoRealEarMeasurementDataForOfficeSystem(airConductionThresholdModel, uncomfortableLevelModel);
            this._activeOfficeSystemAutoRealEarMeasurementData.Push((undoRedoSynchronizationId, officeSystemModel));

            this._remRelatedUndoRedoSynchronizationIds.Add(undoRedoSynchronizationId);
        }
    
        /// <summary>
        /// Does nothing unless the id is non-null and present in the comparison stack. It then pops
        /// entries onto the destination stack up to and including the matching one, which reverses
        /// their order. For example, a comparison stack A,B,C with C on top and id B moves C and
        /// then B, leaving A, and B ends on top of the destination.
        /// </summary>
        static internal void StackSwap<T>(Stack<(Guid SynchronizationId, T Value)> comparisonStack, Stack<(Guid SynchronizationId, T Value)> destinationStack, Guid? synchronizationGuid)
        {
            if (comparisonStack.Count > 0 && synchronizationGuid.HasValue && comparisonStack.Any(x => x.SynchronizationId == synchronizationGuid.Value))
            {
                var keepPopping = false;
                while (!keepPopping)
                {
                    var val = comparisonStack.Pop();
                    if (val.SynchronizationId == synchronizationGuid.Value)
                    {
                        keepPopping = true; // break out after we move the REM data for this undo or redo operation from one stack to another
                    }

                    destinationStack.Push(val);
                }
            }
        }

        /// <summary>
        /// Names the file by side and measurement hash in the temp folder.
        /// ClearCachedMeasurementData deletes these files by SearchPattern.
        /// </summary>
        private string GetAidedGraphPathForCurrentInstrumentState()
        {
            var file = $"AutoRealEarGraph_{this._instrument.Side}_{this.RealEarUnaidedGainAndModelErrorHash}.png";

            return Path.Combine(Path.GetTempPath(), file);
        }

        /// <summary>
        /// Uses the same naming scheme as the graph path, so the two files always share side and
        /// hash.
        /// </summary>
        private string GetAidedGraphLegendPathForCurrentInstrumentState()
        {
            var file = $"AutoRealEarGraphLegend_{this._instrument.Side}_{this.RealEarUnaidedGainAndModelErrorHash}.png";

            return Path.Combine(Path.GetTempPath(), file);
        }

        /// <summary>
        /// Reads the top sync id of each undo manager stack. Entries are swapped only when one id
        /// differs from the last one seen and belongs to a cached REM step. Example: after caching
        /// X and Y and undoing Y, the redo top is Y, so Y moves from active to inactive and X is on
        /// top again. After redoing Y, the undo top is Y again, so Y moves back.
        /// </summary>
        private void UndoMgr_UndoRedoStackChanged(object sender, EventArgs e)
        {
            Guid? redoSynchronizationId = null;
            Guid? undoSynchronizationId = null;

            if (GlobalFittingData.Instance.UndoMgr.UndoStack.Count() > 0)
            {
                undoSynchronizationId = GlobalFittingData.Instance.UndoMgr.UndoStack.Peek().UndoSyncId;
            }

            if (GlobalFittingData.Instance.UndoMgr.RedoStack.Count() > 0)
            {
                redoSynchronizationId = GlobalFittingData.Instance.UndoMgr.RedoStack.Peek().UndoSyncId;
            }

            // The RedoSync ID only matters if the undo stack has something in it - otherwise it's a NEW redo op from the undo menu and not from a real undo; check that
            // when looking to swap out REM stacks. If there's a redo operation, undo is going to also be fired (this is how the Data Tracking, REM, and ABF stacks are hoisted) - check if
            // undo fires first (and triggers an ABF stack hoist, which also sets the synchronization ID) - before checking redo.
            if ((redoSynchronizationId != null && redoSynchronizationId != this._previousRedoSynchronizationId && this._remRelatedUndoRedoSynchronizationIds.Contains(redoSynchronizationId.Value)) ||
                    (undoSynchronizationId != null && undoSynchronizationId != this._previousUndoSynchronizationId && this._remRelatedUndoRedoSynchronizationIds.Contains(undoSynchronizationId.Value)))
            {
                // Each pair runs the undo-direction move first and then the redo-direction move,
                // using the ids read above.
                StackSwap(this._inactiveDataTrackingAutoRealEarMeasurementData, this._activeDataTrackingAutoRealEarMeasurementData, undoSynchronizationId);
                StackSwap(this._activeDataTrackingAutoRealEarMeasurementData, this._inactiveDataTrackingAutoRealEarMeasurementData, redoSynchronizationId);

                StackSwap(this._inactiveOfficeSystemAutoRealEarMeasurementData, this._activeOfficeSystemAutoRealEarMeasurementData, undoSynchronizationId);
                StackSwap(this._activeOfficeSystemAutoRealEarMeasurementData, this._inactiveOfficeSystemAutoRealEarMeasurementData, redoSynchronizationId);

                StackSwap(this._inactiveTechnicalToolboxAutoRealEarMeasurementData, this._activeTechnicalToolboxAutoRealEarMeasurementData, undoSynchronizationId);
                StackSwap(this._activeTechnicalToolboxAutoRealEarMeasurementData, this._inactiveTechnicalToolboxAutoRealEarMeasurementData, redoSynchronizationId);
            }
                
            // Stored even when no swap happened, so the next event compares against the current
            // tops.
            this._previousUndoSynchronizationId = undoSynchronizationId;
            this._previousRedoSynchronizationId = redoSynchronizationId;
        }

        /// <summary>
        /// Once the redo history is gone, undone steps cannot return, so their inactive snapshots
        /// are dropped.
        /// </summary>
        private void UndoMgr_RedoStackCleared(object sender, EventArgs e)
        {
            this._inactiveDataTrackingAutoRealEarMeasurementData.Clear();
            this._inactiveTechnicalToolboxAutoRealEarMeasurementData.Clear();
            this._inactiveOfficeSystemAutoRealEarMeasurementData.Clear();
        }

        /// <summary>
        /// Empties all six stacks and deletes temp graph files. The REM-related id set and any
        /// cached prior visit are kept.
        /// </summary>
        public void ClearCachedMeasurementData()
        {
            this._activeDataTrackingAutoRealEarMeasurementData.Clear();
            this._inactiveDataTrackingAutoRealEarMeasurementData.Clear();

            this._activeTechnicalToolboxAutoRealEarMeasurementData.Clear();
            this._inactiveTechnicalToolboxAutoRealEarMeasurementData.Clear();

            this._activeOfficeSystemAutoRealEarMeasurementData.Clear();
            this._inactiveOfficeSystemAutoRealEarMeasurementData.Clear();

            // Cleanup the REM graphs from the temp folder
            try
            {
                // The pattern carries no side or hash, so graphs for every side in the temp folder
                // are deleted, not just this instrument's.
                var graphs = Directory.GetFiles(Path.GetTempPath(), SearchPattern);

                foreach (var graph in graphs)
                {
                    File.Delete(graph);
                }
            }
            catch
            {
                // Not a big issue if we can't clean up the REM graphs.
            }
        }

        /// <summary>
        /// Detaches the sub-feature and undo manager handlers. Through ClearCachedMeasurementData
        /// it also empties every stack and deletes temp graphs, then releases the undo item.
        /// </summary>
        public void Dispose()
        {
            if (this._autoRealEarMeasurementSubFeature != null)
            {
                this._autoRealEarMeasurementSubFeature.ModelChanged -= this.MeasuredRealEarDataFeature_ModelChanged;
            }

            this.ClearCachedMeasurementData();
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= this.UndoMgr_UndoRedoStackChanged;
            GlobalFittingData.Instance.UndoMgr.RedoStackChanged -= this.UndoMgr_UndoRedoStackChanged;
            GlobalFittingData.Instance.UndoMgr.RedoStackCleared -= this.UndoMgr_RedoStackCleared;
            this._undoItem?.Dispose();
            this._undoItem = null;
        }

        [Localizable(false)]
        private void LogMessage(string message)
        {
            // Prefixes each message with the managed thread id and instrument side, formatted with
            // the invariant culture. It reads _instrument.Side, so logging needs a bound
            // instrument.
            var messageWithInstrumentIdentifier = FormattableString.Invariant($"AutoREM ({System.Threading.Thread.CurrentThread.ManagedThreadId}) ({this._instrument.Side}): {message}");

            this._logger.Info(messageWithInstrumentIdentifier, null);
        }
    }
}
