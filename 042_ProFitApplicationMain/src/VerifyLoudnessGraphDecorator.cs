/*
 * Adapts the shared WPF adjustment decorator to the verify-loudness graph of a single side. It
 * hands that side's VerifyComfort view model this object as graphical adjuster and audiometer
 * manager, and relays audiometer tone events back to it. Decorate and UnDecorate must be paired,
 * since they add and remove the same handlers and set and clear the same hooks. PrepareToPlayTones
 * records and overrides the instrument's mute state, which RestoreMuteState puts back. Tone levels
 * pass through ToTwoCcSpl, which converts them only for the revised ear simulator coupler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using NAudio.Wave.SampleProviders;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.Commands;
using ProFit.Application.Main.Patterns;
using ProFit.Application.MVC;
using ProFit.Framework.Communications.Audiometer;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using IAudiometerManager = ProFit.Application.FittingViews.FittingGraphs.IAudiometerManager;
using PointF = System.Drawing.PointF;
using Spectrum = PRINOZO.Common.ComponentFramework.Data.Spectrum;
using Thread = System.Threading.Thread;


namespace ProFit.Application.Main
{
    public class VerifyLoudnessGraphDecorator : WpfPanelAdjustmentDecoratorBase, IVerifyLoudnessGraphDecorator, IAudiometerManager
    { 
        /// <summary>
        /// May be null, in which case Decorate and UnDecorate skip all audiometer event wiring.
        /// </summary>
        private readonly Framework.Communications.Audiometer.IAudiometerManager _audiometerManager;
        /// <summary>
        /// Each audiometer event handler checks InvokeRequired on this and, when true, re-posts
        /// itself through BeginInvoke.
        /// </summary>
        private readonly IBeginInvoke _beginInvoke;
       
        /// <summary>
        /// Both view models go to the base constructor; Side selects which entry of
        /// BothSidesClients this decorator works on.
        /// </summary>
        public VerifyLoudnessGraphDecorator(PRINOZO.Common.ComponentFramework.Data.Side singleSide, Framework.Communications.Audiometer.IAudiometerManager audiometerManager,
            FittingGraphViewModel leftVM, FittingGraphViewModel rightVM, ProFitFittingController controller, WPFMainGraphDecorator mainGraphDecorator, 
            VisualCuesMediatorManager visualCuesMediatorManager, IBeginInvoke beginInvoke) :
            base(leftVM, rightVM, controller, mainGraphDecorator, visualCuesMediatorManager)
        {
            Side = singleSide;
            _audiometerManager = audiometerManager;
            _beginInvoke = beginInvoke;
        }

        public Side Side { get; private set; }

        /// <summary>
        /// After UpdateViewModels, the entry for Side is the only one that can be non-null.
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel => BothSidesClients[Side.ToFittingSide()];

        public override void Decorate()
        {
            base.Decorate();

            // Sets AllowInactiveAdjustments on every mediator of the shared manager, not only
            // those of this side.
            foreach (var wpfGraphicalAdjustmentsMediator in VisualCuesMediatorManager.VisualCuesMediators.Values)
            {
                wpfGraphicalAdjustmentsMediator.AllowInactiveAdjustments = true;
            }
            // Hands this object to VerifyComfort in both roles; UnDecorate clears both before
            // anything else.
            FittingGraphViewModel.VerifyComfort.SetupGraphicalAdjustments(this);
            FittingGraphViewModel.VerifyComfort.SetupAudiometerManager(this);


            // Each handler added here is removed by the matching block in UnDecorate, so the two
            // lists must be kept in step.
            if (_audiometerManager != null)
            {
                _audiometerManager.ToneStarting += OnToneStarting;
                _audiometerManager.ToneFinished += OnToneFinished;
                _audiometerManager.TonesStarting += OnTonesStarting;
                _audiometerManager.TonesFinished += OnTonesFinished;
                _audiometerManager.CommunicationFailureOccurred += AudiometerManagerOnCommunicationFailureOccurred;
            }

            foreach (var fittingGraphViewModel in BothSidesClients.Values)
            {
                // Gives response curves an arrow hover cursor; the null-conditional skips a side
                // whose view model is null, as UpdateViewModels leaves the opposite side.
                fittingGraphViewModel?.ResponseCurves.ForEachCurveViewModel(curveVM => curveVM.HoverCursor = System.Windows.Input.Cursors.Arrow);
            }
        }

        private void AudiometerManagerOnCommunicationFailureOccurred(object sender, CommunicationFailureEventArgs e)
        {
            this.Controller.HandleExceptionIfNeeded(e.Side, e.CommunicationException);
        }

        public override void UnDecorate()
        {
            // Clears the VerifyComfort hooks and event subscriptions before base.UnDecorate, the
            // reverse of the order in Decorate.
            FittingGraphViewModel.VerifyComfort.ClearGraphicalAdjustments();
            FittingGraphViewModel.VerifyComfort.ClearAudiometerManager();
            if (_audiometerManager != null)
            {
                _audiometerManager.ToneStarting -= OnToneStarting;
                _audiometerManager.ToneFinished -= OnToneFinished;
                _audiometerManager.TonesStarting -= OnTonesStarting;
                _audiometerManager.TonesFinished -= OnTonesFinished;
                _audiometerManager.CommunicationFailureOccurred -= AudiometerManagerOnCommunicationFailureOccurred;
            }
            base.UnDecorate();
        }

        protected void ForAllVerifyComfortCurvesOnAllSides(Action<CurveViewModel> action)
        {
            foreach (FittingGraphViewModel fittingGraphViewModel in BothSidesClients.Values)
            {
                fittingGraphViewModel?.VerifyComfort.ForEachCurveViewModel(action);
            }
        }

        public override void UpdateViewModels(FittingGraphViewModel LeftGraphViewModel, FittingGraphViewModel RightGraphViewModel)
        {
            //dismantle the decorators
            bool wasDecorated = this.IsDecorated;
            // UnDecorate runs against the old view models so their hooks are cleared before the
            // dictionary is replaced; Decorate then reapplies them to the new one.
            if (wasDecorated) { UnDecorate(); }
            BothSidesClients = new Dictionary<FittingSide, FittingGraphViewModel>();
            // Only the entry for Side receives a view model; for example, with Side Left the
            // dictionary holds Left mapped to LeftGraphViewModel and Right mapped to null.
            BothSidesClients.Add(FittingSide.Left, (Side == PRINOZO.Common.ComponentFramework.Data.Side.Left) ? LeftGraphViewModel : null);
            BothSidesClients.Add(FittingSide.Right, (Side == PRINOZO.Common.ComponentFramework.Data.Side.Right) ? RightGraphViewModel : null);
            
            //reinstall decorators
            if (wasDecorated) { Decorate(); }
        }

        public override void OnVcmIsAdjustmentSelectedChanged_Override(object sender, EventArgs e) { } //does nothing on Verify Loudness.

        public override void OnVcmSelectedAdjustmentsChanged_Override(object sender, VisualCuesUpdatedEventArgs e)
        {
            // The mediator for the curve's input level supplies the ShowDecrease and ShowIncrease
            // flags passed to the curve below.
            VisualCuesMediator mediator = GetMediatorFromCurveInputLevel(e.CurveInputLevel);

            //update the precise contour graph viewmodel
            if (FittingGraphViewModel != null)
            {
                // Empty lists are the default, so a change set from the other side refreshes this
                // curve with no selection, hover or weak selection.
                var SelectedIndices = new List<int>(); var HoveredIndices = new List<int>(); var WeakSelectedIndices = new List<int>();

                // For verify loudness, only update the selected indices etc from the selecting side.
                if (e.SetFromSide == Side.ToFittingSide())
                {
                    SelectedIndices = e.SelectedIndices[Side.ToFittingSide()];
                    HoveredIndices = e.HoveredIndices[Side.ToFittingSide()];
                    WeakSelectedIndices = e.WeakSelectedIndices[Side.ToFittingSide()]; 
                }

                // If VerifyComfort has no curve for this input level, nothing is updated.
                var curveViewModel = FittingGraphViewModel.VerifyComfort.GetCurveViewModel(e.CurveInputLevel);
                curveViewModel?.OnSelectedAdjustmentsChanged(true, null, SelectedIndices, HoveredIndices, WeakSelectedIndices, mediator.ShowDecrease, mediator.ShowIncrease, true);
            }
        }
        public int ActiveMemoryEnteringVerifyLoudness { get; set; }

        /// <summary>
        /// Saves the mute flags for RestoreMuteState, calls SetMuteState(true, false) and turns
        /// MuteEnabled off, then asks VerifyComfort for the sweep's frequencies and levels in the
        /// given direction and converts the levels in place.
        /// </summary>
        public void PrepareToPlayTones(bool isPlayDirectionWest, ref int[] playFrequencies, ref double[] playLevels)
        {
            var muteSideManager = FittingGraphViewModel.ResponseCurves.FittingInstrument.MuteSideManager;
            FittingGraphViewModel.VerifyComfort.MuteEnabledOnSweepStart = muteSideManager.MuteEnabled;
            FittingGraphViewModel.VerifyComfort.MutedOnSweepStart = muteSideManager.MuteActive;
            muteSideManager.SetMuteState(true, false);
            muteSideManager.MuteEnabled = false;

            double tonePresentationLevel;
            FittingGraphViewModel.VerifyComfort.GetVerifyComfortFrequenciesAndLevelsToPlay(isPlayDirectionWest,
                                                                                           ref playFrequencies, ref playLevels,
                                                                                           out tonePresentationLevel);
            // With no frequencies the levels stay unconverted, while the mute changes above remain
            // until RestoreMuteState.
            if (playFrequencies.Length == 0) { return; }

            // The converted values are copied into the caller's playLevels array from index 0, so
            // the array passed by ref is overwritten rather than replaced.
            ToTwoCcSpl(tonePresentationLevel, new Spectrum(playLevels, new SpectrumDefinition(playFrequencies))).Values.AsArray().CopyTo(playLevels, 0);
            // Two spectra remain: the original playLevels and the 2cc spl playLevels calculated in ToTwoCcSpl,
            // which isn't needed outside the scope of that method, and therefore isn't returned from it.
        }
        /// <summary>
        /// Mute is re-enabled only if it was enabled at sweep start, and unmuted only if it was not
        /// muted then; otherwise the state set by PrepareToPlayTones is left as it is.
        /// </summary>
        public void RestoreMuteState()
        {
            if (FittingGraphViewModel.VerifyComfort.MuteEnabledOnSweepStart)
            {
                FittingGraphViewModel.ResponseCurves.FittingInstrument.MuteSideManager.MuteEnabled = true;
            }
            if (!FittingGraphViewModel.VerifyComfort.MutedOnSweepStart)
            {
                FittingGraphViewModel.ResponseCurves.FittingInstrument.MuteSideManager.SetMuteState(false, false);
            }
        }

        public IVerifyLoudnessGraphDecorator OtherSideDecorator { get; private set; }
        
        public void SetOtherSideDecorator(IVerifyLoudnessGraphDecorator otherSideDecorator)
        {
            OtherSideDecorator = otherSideDecorator;
        }

        /// <summary>
        /// Converts the level with ToTwoCcSpl at inputLevel, stops any tones already playing, then
        /// starts the single tone on Side in SPL dB at the audiometer's sweep speed.
        /// </summary>
        public async Task PlayToneAsync(int frequency, double level, double inputLevel)
        {
            int[] frequencies = { frequency };
            double[] levels = { level };
            levels[0] = ToTwoCcSpl(inputLevel, new Spectrum(levels, new SpectrumDefinition(frequencies))).Levels.First();

            _audiometerManager.StopTones();
            var fittingInstrumentSource = Controller.Model.SideContexts[Side].ContextInitializeInstrumentSource;
            // Tones count as presented via the model unless the side's instrument source is live
            // or cloud.
            bool presentedViaModel = !fittingInstrumentSource.IsLiveOrCloud();
            await _audiometerManager.StartPlayingTonesAsync(presentedViaModel, Side, frequencies, levels, _audiometerManager.SweepSpeed, AudiometerLevelUnit.SplDb);
        }

        /// <summary>
        /// Only the RevisedEarSimulator coupler triggers conversion to a 2cc response; for any
        /// other coupler the input spectrum is returned unchanged.
        /// </summary>
        private Spectrum ToTwoCcSpl(double inputLevel, Spectrum spectrum)
        {
            var fittingInstrument = FittingGraphViewModel.ResponseCurves.FittingInstrument;
            if (fittingInstrument.ModelAndTargetParameters.Coupler == PRINOZO.VirtualFitting.ComponentFramework.Data.CouplerMode.RevisedEarSimulator)
            {
                var responseSupport = fittingInstrument.VirtualHearingAid.GetComponent<IAcousticViewConversionService>();
                var config = fittingInstrument.VirtualHearingAid.GetComponent<IFittingConfigurationFeature>();

                // Builds a flat input spectrum: a three-frequency spectrum at inputLevel 65 gets
                // inputs {65, 65, 65}, and inputLevel is also rounded to an int for the
                // FittingSpectrum.
                var inputLevels = new Spectrum(Enumerable.Repeat(inputLevel, spectrum.Count), spectrum.Definition);
                spectrum = responseSupport.ConvertToTwoCCResponse(
                        new PRINOZO.VirtualFitting.ComponentFramework.Data.FittingSpectrum(spectrum, inputLevels, Convert.ToInt32(inputLevel), PRINOZO.VirtualFitting.ComponentFramework.Data.CouplerMode.RevisedEarSimulator, PRINOZO.VirtualFitting.ComponentFramework.Data.InputStimulusType.Stationary, PRINOZO.VirtualFitting.ComponentFramework.Data.LevelUnit.Spl), // source
                        config.FittingFormula.Position,   // position
                        false,                            // hasDirectSound
                        null)
                    .GetOutputSpectrum(PRINOZO.VirtualFitting.ComponentFramework.Data.Bandwidth.Warped); // destination
            }
            return spectrum;
        }

        #region com events

        private void OnToneStarting(object sender, SingleTonePresentationEventArgs e)
        {
            // Off the owning thread, the handler re-posts itself with the same arguments and
            // returns, so the body below runs only on that thread; the other three handlers work
            // the same way.
            if (_beginInvoke.InvokeRequired)
            {
                _beginInvoke.BeginInvoke(new Action(() => OnToneStarting(sender, e)));
                return;
            }
            // Events for any other side are ignored.
            if (e.Side == Side)
            {
                FittingGraphViewModel.VerifyComfort.OnStartingTone(e.Frequency, e.Level);
            }
        }

        private void OnToneFinished(object sender, SingleTonePresentationEventArgs e)
        {
            if (_beginInvoke.InvokeRequired)
            {
                _beginInvoke.BeginInvoke(new Action(() => OnToneFinished(sender, e)));
                return;
            }
            if (e.Side == Side)
            {
                FittingGraphViewModel.VerifyComfort.OnFinishedTone(e.Frequency, e.Level);
            }
        }

        private void OnTonesStarting(object sender, TonePresentationEventArgs e)
        {
            if (_beginInvoke.InvokeRequired)
            {
                _beginInvoke.BeginInvoke(new Action(() => OnTonesStarting(sender, e)));
                return;
            }
            if (e.Side == Side)
            {
                FittingGraphViewModel.VerifyComfort.OnStartingTones();
            }
        }

        private void OnTonesFinished(object sender, TonePresentationEventArgs e)
        {
            if (_beginInvoke.InvokeRequired)
            {
                _beginInvoke.BeginInvoke(new Action(() => OnTonesFinished(sender, e)));
                return;
            }
            if (e.Side == Side)
            {
                // Of the four handlers, only OnFinishedTones receives the side, converted to a
                // FittingSide.
                FittingGraphViewModel.VerifyComfort.OnFinishedTones(e.Side.ToFittingSide());
            }
        }

        #endregion

        public override bool DoesCurveClearSelectionWhenFocusLost(CurveInputLevel lvl)
        {
            // Visual cues should never clear out automatically when they lose focus -
            // doing so causes all of the cues to vanish when moving path between cues in verify loudness
            // and the middle region (like interior carets in the caret path) background don't get a chance to reinit before the cues come back,
            // which causes continuity issues between the cues on both sides and the middle region (no region directions).
            return false;
        }
    }
}
