/*
 * Tracks an in-situ audiogram for each ear next to the fitting audiogram held by
 * FittingDataManager. Per-side InSituActionState entries decide whether the UI may offer
 * change-targets or best-fit from it. HandleAudiogramChange writes incoming curves into
 * PrimaryInSituAudiogram. Point edits and instrument changes update the per-side states and raise
 * the weak CanBestFitChanged and CanChangeTargetsChanged events so listeners re-query
 * GetCanBestFit and GetCanChangeTargets. The Use... methods copy the in-situ audiogram into the
 * fitting, optionally running a best fit inside one undo transaction while linked presets are
 * briefly unlinked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore
{
    public class InSituAudiogramManager : IDisposable
    {
        /// <summary>
        /// Compared with TranslationContext.CurrentTargetAudience in IsInSituAudiogramValid. On a
        /// match, only bone conduction thresholds are validated.
        /// </summary>
        private const string Velradex = "Velradex";
        /// <summary>
        /// Holds the best-fit state, change-target state and two dirty flags for each side. The
        /// update methods read a side's entry, modify it and store it back.
        /// </summary>
        private readonly ProFit.Framework.Components.Pair<InSituActionState> _insituActionStates = new ProFit.Framework.Components.Pair<InSituActionState>();
        private readonly FittingDataManager _fittingDataManager;
        /// <summary>
        /// A cached copy of the data manager's instruments. FittingDataManager_InstrumentChanged
        /// replaces one side at a time.
        /// </summary>
        private readonly ProFit.Framework.Components.Pair<IFittingInstrument> _fittingInstruments;
        /// <summary>
        /// Set only while HandleAudiogramChange writes curves, so the PointChanged handler skips
        /// its own dirty check during that write.
        /// </summary>
        private bool _processingExternalAudiogramChange = false;
        private Shared.Framework.Components.WeakMulticastDelegate<System.EventHandler> _canBestFitChanged;
        private Shared.Framework.Components.WeakMulticastDelegate<System.EventHandler> _canChangeTargetsChanged;
        private Shared.Framework.Components.WeakMulticastDelegate<System.EventHandler> _externalAudiogramChange;

        public InSituAudiogramManager(
            PRINOZO.VirtualFitting.ComponentFramework.Data.IAudiogram leftAudiogram,
            PRINOZO.VirtualFitting.ComponentFramework.Data.IAudiogram rightAudiogram,
            FittingDataManager fittingDataManager)
        {
            // Estimated points are stripped before the audiogram is stored. A null audiogram for a
            // side passes null through to FittingAudiogram.
            this.PrimaryInSituAudiogram = new FittingAudiogram(leftAudiogram?.RemoveEstimatedPoints(), rightAudiogram?.RemoveEstimatedPoints());
            this.PrimaryInSituAudiogram.PointChanged += this._primaryInSituFittingAudiogram_PointChanged;

            // Both sides start Unknown and not dirty, so GetCanBestFit and GetCanChangeTargets
            // return false until a point change marks a side dirty.
            this._insituActionStates.Left = new InSituActionState(InSituChangeTargetState.Unknown, InSituBestFitState.Unknown, false, false);
            this._insituActionStates.Right = new InSituActionState(InSituChangeTargetState.Unknown, InSituBestFitState.Unknown, false, false);

            this._fittingDataManager = fittingDataManager;
            this._fittingInstruments = new ProFit.Framework.Components.Pair<IFittingInstrument>(fittingDataManager.Instruments.Left, fittingDataManager.Instruments.Right);
            this._fittingDataManager.InstrumentChanged += this.FittingDataManager_InstrumentChanged;
            this._fittingInstruments.Left.LiveDisconnectedModeChanged += this.FittingInstrument_LiveDisconnectedModeChanged;
            this._fittingInstruments.Right.LiveDisconnectedModeChanged += this.FittingInstrument_LiveDisconnectedModeChanged;
        }

        private void FittingInstrument_LiveDisconnectedModeChanged(object sender, System.EventArgs e)
        {
            // The sender must be a FittingInstrument, otherwise the cast throws. Both availability
            // events are raised for that side.
            this.ForceInSituRefreshBecauseOfInstrumentChange(((FittingInstrument)sender).Side.ToFittingSide());
        }

        private void FittingDataManager_InstrumentChanged(object sender, SideEventArgs e)
        {
            // The cache is refreshed before the events fire, so listeners that call GetCanBestFit
            // or GetCanChangeTargets see the new instrument.
            this._fittingInstruments[e.Side.ToSide()] = this._fittingDataManager.Instruments[e.Side.ToSide()];
            this.ForceInSituRefreshBecauseOfInstrumentChange(e.Side);
        }

        private void _primaryInSituFittingAudiogram_PointChanged(object sender, System.EventArgs e)
        {
            // HandleAudiogramChange sets the states itself after writing curves, so point changes
            // raised during that write are ignored here.
            if (this._processingExternalAudiogramChange) return;

            // The event args must be NGFittingAudiogramCurveChangedEventArgs, otherwise the cast
            // throws.
            var side = ((NGFittingAudiogramCurveChangedEventArgs)e).Side.ToSide();

            // States are only recalculated for an instrument whose CrosDeviceType is not None.
            if (this._fittingInstruments[side].CrosDeviceType == PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.None) return;

            // The side counts as dirty when the fitting audiogram no longer equals the in-situ
            // audiogram.
            var audiogramNowDirty = !(this._fittingDataManager.AudiogramForSide(side).IsEntireTranslatedAudiogramSideEqual(this.PrimaryInSituAudiogram.AudiogramForSide(side)));
            // The best-fit update also resets the change-target state and both dirty flags. The
            // following call then sets the change-target state explicitly and raises
            // CanChangeTargetsChanged again.
            this.UpdateInSituBestFitState(side, InSituBestFitState.NotUsingInSituBestFit, audiogramNowDirty);
            this.UpdateInSituChangeTargetState(side, InSituChangeTargetState.NotUsingInSituChangeTargets, audiogramNowDirty);

        }

        /// <summary>
        /// Fires when the can best fit state changes for a side.  Notify observers that they need to redo their UI.
        /// </summary>
        [Shared.Framework.Components.WeakEvent("_canBestFitChanged")]
        public event EventHandler CanBestFitChanged
        {
            add => Shared.Framework.Components.WeakMulticastDelegate<EventHandler>.Add(ref this._canBestFitChanged, value);
            remove => Shared.Framework.Components.WeakMulticastDelegate<EventHandler>.Remove(ref this._canBestFitChanged, value);
        }

        /// <summary>
        /// Fires when the can best fit state changes for a side.  Notify observers that they need to redo their UI.
        /// </summary>
        private void OnCanBestFitChanged(ProFit.Framework.Components.FittingSide side)
        {
            // The sender is null. Listeners learn which side changed from the SideEventArgs.
            this._canBestFitChanged?.Invoke(null, new SideEventArgs(side));
        }

        /// <summary>
        /// Fires when the change target state changes for a side.  Notify observers that they need to redo their UI.
        /// </summary>
        [Shared.Framework.Components.WeakEvent("_canChangeTargetsChanged")]
        public event EventHandler CanChangeTargetsChanged
        {
            add => Shared.Framework.Components.WeakMulticastDelegate<EventHandler>.Add(ref this._canChangeTargetsChanged, value);
            remove => Shared.Framework.Components.WeakMulticastDelegate<EventHandler>.Remove(ref this._canChangeTargetsChanged, value);
        }

        /// <summary>
        /// Fires when the change target state changes for a side.  Notify observers that they need to redo their UI.
        /// </summary>
        private void OnCanChangeTargetsChanged(ProFit.Framework.Components.FittingSide side)
        {
            this._canChangeTargetsChanged?.Invoke(null, new SideEventArgs(side));
        }

        /// <summary>
        /// Fires when the first audiogram change occurs, so tabs can initialize when the do not display for this side.
        /// </summary>
        [Shared.Framework.Components.WeakEvent("_externalAudiogramChange")]
        public event EventHandler ExternalAudiogramChange
        {
            add => Shared.Framework.Components.WeakMulticastDelegate<EventHandler>.Add(ref this._externalAudiogramChange, value);
            remove => Shared.Framework.Components.WeakMulticastDelegate<EventHandler>.Remove(ref this._externalAudiogramChange, value);
        }


        /// <summary>
        /// Notifies other in-situ features of a change in the Audiogram.
        /// </summary>
        protected void OnAudiogramChange(ProFit.Framework.Components.FittingSide side, bool isExternalChange)
        {
            foreach (var singleSide in side.GetDormerex2SingleSideIterator())
            {
                // Raised once for each single side the iterator yields, with this instance as
                // sender and the isExternalChange flag passed through.
                this._externalAudiogramChange?.Invoke(this, new InSituAudiometerManager.SideSpecificAudiogramRefreshEventArgs(singleSide, isExternalChange));
            }
        }

        /// <summary>
        /// Get-only; built once in the constructor and holding both sides.
        /// </summary>
        public FittingAudiogram PrimaryInSituAudiogram
        {
            get;
        }

        public bool GetCanChangeTargets(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            // Checks run in order, and the first one that fails is logged with its reason. The
            // "simulation" message covers all three of these conditions: a VirtualHearingAid is
            // present, the source is live or cloud, and the instrument can communicate.
            if (this._fittingInstruments[side].VirtualHearingAid != null && this._fittingInstruments[side].Source.IsLiveOrCloud() && this._fittingInstruments[side].CanCommunicateWithLiveInstrument)
            {
                if (this.GetAudiogramIsDirtyForChangeTargets(side))
                {
                    if (this.IsInSituAudiogramValid(side))
                    {
                        // A dirty flag alone is not enough. The audiograms must still differ when
                        // this is called.
                        if (!(this._fittingDataManager.AudiogramForSide(side).IsEntireTranslatedAudiogramSideEqual(this.PrimaryInSituAudiogram.AudiogramForSide(side))))
                        {
                            if (this.GetInSituChangeTargetState(side) != InSituChangeTargetState.CurrentlyUsingInSituTargets)
                            {
                                // True only when every check passes and the side is not already
                                // using in-situ targets.
                                return true; // can change targets
                            }
                            else
                            {
                                ProFit.Framework.Components.BasicLogManager.GetLogger(this.GetType()).Info("GetCanChangeTargets - returning false because the InSitu audiogram is being used for the fitting");
                            }
                        }
                        else
                        {
                            ProFit.Framework.Components.BasicLogManager.GetLogger(this.GetType()).Info("GetCanChangeTargets - returning false because the InSitu audiogram is equal to the fitting audiogram");
                        }
                    }
                    else
                    {
                        ProFit.Framework.Components.BasicLogManager.GetLogger(this.GetType()).Info("GetCanChangeTargets - returning false because of an invalid audiogram");
                    }
                }
                else
                {
                    ProFit.Framework.Components.BasicLogManager.GetLogger(this.GetType()).Info("GetCanChangeTargets - returning false because InSitu audiogram is not dirty");
                }
            }
            else
            {
                ProFit.Framework.Components.BasicLogManager.GetLogger(this.GetType()).Info("GetCanChangeTargets - returning false because of a simulation");
            }
            return false;
        }

        public bool GetCanBestFit(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            // The same gate as GetCanChangeTargets, but without the VirtualHearingAid null check,
            // without the equality test and without logging. It blocks only when best fit is
            // already in use.
            if (this._fittingInstruments[side].Source.IsLiveOrCloud() && this._fittingInstruments[side].CanCommunicateWithLiveInstrument && this.GetAudiogramIsDirtyForBestFit(side) && this.IsInSituAudiogramValid(side) && this.GetInSituBestFitState(side) != InSituBestFitState.CurrentlyUsingBestFit)
            {
                return true; // can best fit
            }
            else
            {
                return false;
            }
        }

        public void UsePrimaryInSituAudiogramInFitting(PRINOZO.Common.ComponentFramework.Data.Side side, AudiogramMode audiogramMode)
        {
            // Copies the side's in-situ audiogram into a new Audiogram and sets it as the main
            // one.
            var insituAudiogram = new PRINOZO.VirtualFitting.ComponentFramework.Data.Audiogram(this.PrimaryInSituAudiogram.AudiogramForSide(side));
            this._fittingDataManager.SetMainAudiogram(insituAudiogram, side, audiogramMode, false);
            // Marking the side as CurrentlyUsingInSituTargets and not dirty makes
            // GetCanChangeTargets return false afterwards. The best-fit state is left unchanged.
            this.UpdateInSituChangeTargetState(side, InSituChangeTargetState.CurrentlyUsingInSituTargets, false);
        }

        public void UsePrimaryInSituAudiogramInFittingAndBestFit(ProFit.Framework.Components.FittingSide side, AudiogramMode audiogramMode, AudiogramMode otherSideAudiogramMode)
        {
            switch (side)
            {
                case ProFit.Framework.Components.FittingSide.Left:
                case ProFit.Framework.Components.FittingSide.Right:
                    {
                        PRINOZO.Common.ComponentFramework.Data.Side side2 = side.ToSide();
                        var audiogram = new PRINOZO.VirtualFitting.ComponentFramework.Data.Audiogram(this.PrimaryInSituAudiogram.AudiogramForSide(side2));
                        var newAC = this.PrimaryInSituAudiogram.AudiogramForSide(side2);
                        // The main audiogram must be set before InSituBestFit, because the best
                        // fit runs on whatever is current.
                        this._fittingDataManager.SetMainAudiogram(audiogram, side2, audiogramMode, false);
                        this.InSituBestFit(side);
                        // CurrentlyUsingBestFit also switches the change-target state to
                        // CurrentlyUsingInSituTargets and clears both dirty flags.
                        this.UpdateInSituBestFitState(side2, InSituBestFitState.CurrentlyUsingBestFit, false);
                        break;
                    }
                case ProFit.Framework.Components.FittingSide.Binaural:
                    {
                        var audiogramLeft = new PRINOZO.VirtualFitting.ComponentFramework.Data.Audiogram(this.PrimaryInSituAudiogram.AudiogramForSide(PRINOZO.Common.ComponentFramework.Data.Side.Left));
                        var leftAC = this.PrimaryInSituAudiogram.AudiogramForSide(PRINOZO.Common.ComponentFramework.Data.Side.Left);
                        var audiogramRight = new PRINOZO.VirtualFitting.ComponentFramework.Data.Audiogram(this.PrimaryInSituAudiogram.AudiogramForSide(PRINOZO.Common.ComponentFramework.Data.Side.Right));
                        var rightAC = this.PrimaryInSituAudiogram.AudiogramForSide(PRINOZO.Common.ComponentFramework.Data.Side.Right);

                        // Both audiograms are set before a single Binaural best fit, so both sides
                        // are fitted in one pass with a shared session id. Only audiogramMode is
                        // used here; otherSideAudiogramMode is not applied.
                        this._fittingDataManager.SetMainAudiogram(audiogramLeft, PRINOZO.Common.ComponentFramework.Data.Side.Left, audiogramMode, false);
                        this._fittingDataManager.SetMainAudiogram(audiogramRight, PRINOZO.Common.ComponentFramework.Data.Side.Right, audiogramMode, false);
                        this.InSituBestFit(ProFit.Framework.Components.FittingSide.Binaural);
                        this.UpdateInSituBestFitState(PRINOZO.Common.ComponentFramework.Data.Side.Left, InSituBestFitState.CurrentlyUsingBestFit, false);
                        this.UpdateInSituBestFitState(PRINOZO.Common.ComponentFramework.Data.Side.Right, InSituBestFitState.CurrentlyUsingBestFit, false);
                        break;
                    }
                default:
                    // Any FittingSide value other than Left, Right or Binaural throws.
                    throw new System.Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Invalid side used in UsePrimaryInSituAudiogramInFittingAndBestFit: {0}", side));
            }
        }

        public void HandleAudiogramChange(PRINOZO.Common.ComponentFramework.Data.Side side, PRINOZO.VirtualFitting.ComponentFramework.Data.IAudiogram audiogram, bool isExternalChange)
        {
            // No try/finally surrounds this body.
            this._processingExternalAudiogramChange = true;
            var loggerInstance = ProFit.Framework.Components.BasicLogManager.GetLogger(this.GetType());
            if (isExternalChange)
            {
                loggerInstance.Info(loggerInstance.MakeSummaryString($"Changed Audiogram ({side})"));
            }
            else
            {
                loggerInstance.Info(loggerInstance.MakeSummaryString($"Changed Audiogram - InSitu ({side})"));
            }
            loggerInstance.Info($"AC: {audiogram.AirConductionThresholds}");
            loggerInstance.Info($"BC: {audiogram.BoneConductionThresholds}");
            loggerInstance.Info($"UCL: {audiogram.UncomfortableLevel}");

            // These three writes are where the flag set above suppresses the PointChanged dirty
            // check.
            this.PrimaryInSituAudiogram.SetATLCurve(side, audiogram.AirConductionThresholds);
            this.PrimaryInSituAudiogram.SetBoneThresholdCurve(side, audiogram.BoneConductionThresholds);
            this.PrimaryInSituAudiogram.SetUCLCurve(side, audiogram.UncomfortableLevel);

            // For a CROS instrument, both states are reset to "not using" and not dirty, so
            // neither action is offered until a later point edit marks the side dirty. Other
            // instruments keep their states.
            if (this._fittingInstruments[side].CrosDeviceType != PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.None)
            {
                this.UpdateInSituBestFitState(side, InSituBestFitState.NotUsingInSituBestFit, false);
                this.UpdateInSituChangeTargetState(side, InSituChangeTargetState.NotUsingInSituChangeTargets, false);
            }

            // ExternalAudiogramChange is raised for every change, whether or not the instrument is
            // CROS.
            this.OnAudiogramChange(side.ToFittingSide(), isExternalChange);
            this._processingExternalAudiogramChange = false;
        }

        public void HandleATLClear(PRINOZO.Common.ComponentFramework.Data.Side side, PRINOZO.VirtualFitting.ComponentFramework.Data.AudiogramSpectrum atlCurveForReplacement)
        {
            // Replaces a single curve without setting the processing flag, so any PointChanged
            // raised here goes through the normal dirty check. The two methods below behave the
            // same way.
            this.PrimaryInSituAudiogram.SetATLCurve(side, atlCurveForReplacement);
        }

        public void HandleUCLClear(PRINOZO.Common.ComponentFramework.Data.Side side, PRINOZO.VirtualFitting.ComponentFramework.Data.AudiogramSpectrum uclCurveForReplacement)
        {
            this.PrimaryInSituAudiogram.SetUCLCurve(side, uclCurveForReplacement);
        }

        public void HandleBCLClear(PRINOZO.Common.ComponentFramework.Data.Side side, PRINOZO.VirtualFitting.ComponentFramework.Data.AudiogramSpectrum bclCurveForReplacement)
        {
            this.PrimaryInSituAudiogram.SetBoneThresholdCurve(side, bclCurveForReplacement);
        }

        public bool CanUserUseInSituAudiogramInFitting(ProFit.Framework.Components.FittingSide side)
        {
            switch (side)
            {
                case ProFit.Framework.Components.FittingSide.Binaural:
                    // Binaural needs best fit to be available on both sides. A single side
                    // delegates to GetCanBestFit, and any other value returns false. This relies
                    // on the best-fit gate only, not the change-target gate.
                    if (this.GetCanBestFit(PRINOZO.Common.ComponentFramework.Data.Side.Right) && this.GetCanBestFit(PRINOZO.Common.ComponentFramework.Data.Side.Left))
                    {
                        return true;
                    }
                    break;

                case ProFit.Framework.Components.FittingSide.Left:
                case ProFit.Framework.Components.FittingSide.Right:
                    return this.GetCanBestFit(side.ToSide());

                default:
                    return false;
            }

            return false;
        }

        public void Dispose()
        {
            // Unhooks from the instruments cached at this moment, plus the data manager's
            // InstrumentChanged.
            this._fittingInstruments[PRINOZO.Common.ComponentFramework.Data.Side.Left].LiveDisconnectedModeChanged -= this.FittingInstrument_LiveDisconnectedModeChanged;
            this._fittingInstruments[PRINOZO.Common.ComponentFramework.Data.Side.Right].LiveDisconnectedModeChanged -= this.FittingInstrument_LiveDisconnectedModeChanged;
            this._fittingDataManager.InstrumentChanged -= this.FittingDataManager_InstrumentChanged;
        }

        private void ForceInSituRefreshBecauseOfInstrumentChange(ProFit.Framework.Components.FittingSide side)
        {
            // Both events are raised without changing any state, so listeners simply re-evaluate
            // availability for that side.
            this.OnCanBestFitChanged(side);
            this.OnCanChangeTargetsChanged(side);
        }

        private bool GetAudiogramIsDirtyForChangeTargets(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            return this._insituActionStates[side].AudiogramIsDirtyForChangeTargets;
        }

        private bool GetAudiogramIsDirtyForBestFit(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            return this._insituActionStates[side].AudiogramIsDirtyForBestFit;
        }

        private InSituChangeTargetState GetInSituChangeTargetState(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            return this._insituActionStates[side].InSituChangeTargetState;
        }

        private InSituBestFitState GetInSituBestFitState(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            return this._insituActionStates[side].InSituBestFitState;
        }

        private bool IsInSituAudiogramValid(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            // Validation depends on the current instrument's fitting formula.
            var formula = this._fittingInstruments[side].ModelAndTargetParameters.FittingFormula;
            if (ProFit.Framework.Components.TranslationContext.CurrentTargetAudience == Velradex)
            {
                return PRINOZO.VirtualFitting.ComponentFramework.Utils.AudiogramSpectrumExtensions.IsValid(this.PrimaryInSituAudiogram.AudiogramForSide(side).BoneConductionThresholds, formula);
            }
            return this.PrimaryInSituAudiogram.AudiogramForSide(side).IsValid(formula);
        }

        private void InSituBestFit(ProFit.Framework.Components.FittingSide side)
        {
            // The same BestFitSingle undo text is used for both single-side and Binaural fits. The
            // outer finally ends the transaction whatever happens.
            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(BestFitter.GetUndoTextForBestFitMode(BestFitMode.BestFitSingle));
            try
            {
                // Because we are having a best fit, there will be no fitting algo data for the side. We wil need to override the flag for preset linking when we are fitting both sides
                // for linked preset instances and remember to turn these flag back on afterwards

                var starNormalPresetIndexPerSide = new Pair<int>();
                // Starts with empty lists, so sides where nothing gets unlinked are skipped by
                // both the copy loop and the restore loop.
                var presetIndexesToIgnore = new Pair<List<int>>(new List<int>(), new List<int>());
                // Prepare for best fit
                foreach (var fittingSide in side.GetSingleSideIterator())
                {
                    // Store the old star normal preset index before turning off linking, where the appropriate preset will be in linked state
                    starNormalPresetIndexPerSide[fittingSide] = this._fittingInstruments[fittingSide].VirtualHearingAid.GetStarNormalPresetIndex();
                    var linkingFeature = this._fittingInstruments[fittingSide].VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.PresetLinking.IPresetLinkingFeature>();
                    var allLinkedPresets = this._fittingInstruments[fittingSide].VirtualHearingAid.GetLinkedPresetIndexes().ToList();
                    // Only unlink when the star normal preset is one of the linked presets
                    if (allLinkedPresets.Any(m => m == starNormalPresetIndexPerSide[fittingSide]))
                    {
                        presetIndexesToIgnore[fittingSide] = new List<int>(allLinkedPresets);
                        foreach (var index in allLinkedPresets)
                        {
                            linkingFeature.FeaturePresets[index].IsPresetLinked.Position = false;
                        }
                    }
                }

                try
                {
                    // Start a new transaction for all of the multiple events, so they all become a single undo
                    using (this._fittingDataManager.CreateBinauralEventTransaction())
                    {
                        // Only a Binaural fit gets a Guid, so both sides share one session id.
                        // HasValue tells BestFitSingle whether it is part of a binaural fit.
                        Guid? binauralSessionId = side == ProFit.Framework.Components.FittingSide.Binaural ? Guid.NewGuid() : null;
                        // Perform best fit
                        foreach (var fittingSide in side.GetSingleSideIterator())
                        {
                            this._fittingInstruments[fittingSide].BestFitter.BestFitSingle(binauralSessionId.HasValue, binauralSessionId);
                        }
                    }

                    // Copy environment positions, which we ignored when best fitting
                    foreach (var fittingSide in side.GetSingleSideIterator())
                    {
                        var environmentFeature = this._fittingInstruments[fittingSide].VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.Environments.IEnvironmentsFeature>();
                        var featurePresets = environmentFeature.FeaturePresets;
                        // Read after the best fit, so the star normal preset's new environment
                        // position is copied to each remembered preset, including itself.
                        var newPosition = featurePresets[starNormalPresetIndexPerSide[fittingSide]].Environment.Position;
                        // Copy all of the positions of the linked presets, that we changed
                        foreach (var presetIndex in presetIndexesToIgnore[fittingSide])
                        {
                            featurePresets[presetIndex].Environment.Position = newPosition;
                        }
                    }
                }
                finally
                {
                    // restore toggled linking flags
                    foreach (var fittingSide in side.GetSingleSideIterator())
                    {
                        var linkingFeature = this._fittingInstruments[fittingSide].VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.PresetLinking.IPresetLinkingFeature>();
                        // Runs even when the best fit throws, so unlinked presets are always
                        // relinked. Sides with empty lists are untouched.
                        foreach (var index in presetIndexesToIgnore[fittingSide])
                        {
                            linkingFeature.FeaturePresets[index].IsPresetLinked.Position = true;
                        }
                    }
                }
            }
            finally
            {
                // UndoMgr.UndoTransactionEnd() does a check for whether the transaction should be undone accounting for when UndoTransactionBegin()
                // has been nested, while using() has issues with exceptions within the scope. Since this method should be the bottom of whatever tree
                // UndoTransactionBegin() was called on, if an exception is raised by this method it should be handled here without being caught,
                // so the transaction gets undone properly.
                GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();
            }
        }

        /// <summary>
        /// Sets the inSituBestFitState and AudiogramIsDirty state for the designated side.
        /// </summary>
        private void UpdateInSituBestFitState(PRINOZO.Common.ComponentFramework.Data.Side side, InSituBestFitState inSituBestFitState, bool audiogramIsDirty)
        {
            InSituActionState inSituActionState = this._insituActionStates[side];

            // Skipped when both the state and the dirty flag already match, so calling with
            // NotUsingInSituBestFit and false a second time raises no events.
            if ((inSituBestFitState != this.GetInSituBestFitState(side)) ||
                (audiogramIsDirty != this._insituActionStates[side].AudiogramIsDirtyForBestFit))
            {
                inSituActionState.InSituBestFitState = inSituBestFitState;
                inSituActionState.AudiogramIsDirtyForBestFit = audiogramIsDirty;
                // One dirty value is written to both flags, and the change-target state follows
                // the best-fit state. Both events are then raised.
                inSituActionState.AudiogramIsDirtyForChangeTargets = audiogramIsDirty;
                if (inSituBestFitState == InSituBestFitState.CurrentlyUsingBestFit)
                {
                    inSituActionState.InSituChangeTargetState = InSituChangeTargetState.CurrentlyUsingInSituTargets;
                }
                else
                {
                    inSituActionState.InSituChangeTargetState = InSituChangeTargetState.NotUsingInSituChangeTargets;
                }

                this._insituActionStates[side] = inSituActionState;

                this.OnCanChangeTargetsChanged(side.ToFittingSide());
                this.OnCanBestFitChanged(side.ToFittingSide());
            }
        }

        /// <summary>
        /// Sets the changeTargetState and AudiogramIsDirty state for the designated side.
        /// </summary>
        private void UpdateInSituChangeTargetState(PRINOZO.Common.ComponentFramework.Data.Side side, InSituChangeTargetState inSituChangeTargetState, bool audiogramIsDirty)
        {
            InSituActionState inSituActionState = this._insituActionStates[side];

            // Unconditional: only the change-target state and its dirty flag change, leaving the
            // best-fit state and AudiogramIsDirtyForBestFit untouched. CanChangeTargetsChanged is
            // raised even when nothing differs.
            inSituActionState.InSituChangeTargetState = inSituChangeTargetState;
            inSituActionState.AudiogramIsDirtyForChangeTargets = audiogramIsDirty;

            this._insituActionStates[side] = inSituActionState;

            this.OnCanChangeTargetsChanged(side.ToFittingSide());
        }
    }
}
