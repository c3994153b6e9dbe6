/*
 * Supplies one ear's fitting data and display state to graph views, and is shared by the standard
 * and report graph data sources. Most properties read through Controller.Model (exposed as
 * FittingState) and the side context that Side selects, so their results follow Side and the
 * model's contexts at the moment they are read. Subclasses supply the axis labels, memory index,
 * watermark text, directional status and visibility-manager factories. They also compute the
 * Y-axis range into the protected centered fields that CenteredYAxisMin and CenteredYAxisMax
 * expose, and they raise notifications through OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.RealTimeCapture;
using ProFit.Application.MVC;
using ProFit.Framework.Components;

using Side = PRINOZO.Common.ComponentFramework.Data.Side;


namespace ProFit.Application.Main
{
    //This class is intended only to house functionality common to standard fitting mode and report mode graphing datasources
    public abstract class GraphingDataBase : IGraphingData, IDisposable, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Set once by the constructor and never replaced. FittingState treats a null controller as
        /// having no model, while most other members read through it directly.
        /// </summary>
        private readonly ProFitFittingController _controller;

        /// <summary>
        /// Non-null only while a derived class is handling a BinauralFittingDataChanged event.
        /// AddDeferredActionToBinauralFittingDataChangedEvent queues onto it, so a call made
        /// outside that window has no effect.
        /// </summary>
        protected BinauralFittingDataChangedEventArgs activeBinauralFittingDataChangedEventArgs = null;

        // autocentered gain/output graphs require closure of min and max extremes for axis scaling
        protected int _centeredYAxisMin;
        /// <summary>
        /// Written only by the CalculateAutoCenter overloads and CalculateAutoCenterVerifyLoudness.
        /// Both fields stay 0 until one of them has run.
        /// </summary>
        protected int _centeredYAxisMax;

        /// <summary>
        /// Selects which ear's context, instrument and max-stable-gain provider the members read.
        /// The setter raises no PropertyChanged.
        /// </summary>
        private Side _side;

        #endregion // Members


        #region Constructors

        /// <summary>
        /// Only stores its arguments. No events are wired here, so each subclass does its own
        /// subscribing.
        /// </summary>
        protected GraphingDataBase(ProFitFittingController controller, Side side)
        {
            _controller = controller;
            _side = side;
        }

        #endregion // Constructors


        #region Methods
        /// <summary>
        /// Factories for per-curve visibility managers. Each subclass chooses its own manager types
        /// behind the same updates-client interfaces.
        /// </summary>
        public abstract ITargetCurvesVisibilityManager CreateTargetCurvesVisibilityManager(ITargetCurvesVisibilityUpdatesClient updatesClient, bool onFittingReport);
        public abstract IInputStimulusCurvesVisibilityManager CreateInputStimulusCurvesVisibilityManager(IInputStimulusCurvesVisibilityUpdatesClient updatesClient);
        public abstract IResponseCurvesVisibilityManager CreateResponseCurvesVisibilityManager(IResponseCurvesVisibilityUpdatesClient updatesClient, bool onFittingReport);

        /// <summary>
        /// Subclasses fill the centered Y-axis range from the strategy that GetAutoCenterStrategy
        /// picks. The second overload also applies the response-curve visibility flags before the
        /// bounds are read.
        /// </summary>
        public abstract void CalculateAutoCenter(Func<MecoModelInputSource> getModelInput);
        public abstract void CalculateAutoCenter(bool softVisible, bool averageVisible, bool loudVisible, bool maxOutputVisible, Func<MecoModelInputSource> getModelInput);
        #endregion // Methods


        #region PropertyChangedNotification
        /// <summary>
        /// PropertyChanged Event Handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method to both created PropertyChanged event arguments and invoke the PropertyChanged event
        /// for any listeners to this model
        /// </summary>
        /// <param name="propertyName">Name of the property which has changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke makes raising with no subscribers a no-op. The name is
            // passed through as given, with no check that such a property exists.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion //PropertyChangedNotification

        /// <summary>
        /// Lets a listener defer work until every handler of the binaural change in progress has
        /// run; RunAfterAllEventHandlers decides when that is. With no change in progress, the
        /// function is neither run nor stored.
        /// </summary>
        public void AddDeferredActionToBinauralFittingDataChangedEvent(BinauralFittingDataChangedEventArgs.DeferredFunction function)
        {
            if (activeBinauralFittingDataChangedEventArgs != null)
            {
                activeBinauralFittingDataChangedEventArgs.RunAfterAllEventHandlers(function);
            }
        }

        protected MaxStableGainDataProvider MaxStableGainDataProvider
        {
            // Looked up afresh on each read from the instrument of the current Side, so changing
            // Side redirects it.
            get { return Controller.Model.FittingDataManager.Instruments[Side].MaxStableGainDataProvider; }
        }

        #region Properties

        protected ProFitFittingController Controller
        {
            get { return _controller; }
        }

        public Side Side
        {
            get { return _side; }
            set { _side = value; }
        }

        /// <summary>
        /// Gets the fitting state.
        /// </summary>
        /// <value>The state of the fitting.</value>
        protected FittingModel FittingState
        {
            // Null only when no controller was supplied. Many members below dereference it without
            // checking.
            get
            {
                if (Controller == null)
                {
                    return null;
                }
                return Controller.Model;
            }
        }

        /// <summary>
        /// Gets the side context associated with this graph.
        /// </summary>
        /// <value>The associated context.</value>
        protected virtual SideContext AssociatedContext
        {
            // Returns the model's context for Side only while that context reports IsValidContext.
            // A missing model, an invalid context, or a Side other than Left or Right all give
            // null. Example: Side = Right with RightContext invalid returns null even when
            // LeftContext is valid.
            get
            {
                if (FittingState != null)
                {
                    switch (Side)
                    {
                        case Side.Left:
                            if (FittingState.LeftContext.IsValidContext)
                            {
                                return FittingState.LeftContext;
                            }
                            break;
                        case Side.Right:
                            if (FittingState.RightContext.IsValidContext)
                            {
                                return FittingState.RightContext;
                            }
                            break;
                        default:
                            break;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the other side context associated with this graph.
        /// </summary>
        /// <value>The associated context.</value>
        protected virtual SideContext OtherSideAssociatedContext
        {
            // Mirror of AssociatedContext: Left maps to RightContext and Right to LeftContext,
            // each only when valid, otherwise null.
            get
            {
                if (FittingState != null)
                {
                    switch (Side)
                    {
                        case Side.Left:
                            if (FittingState.RightContext.IsValidContext)
                            {
                                return FittingState.RightContext;
                            }
                            break;
                        case Side.Right:
                            if (FittingState.LeftContext.IsValidContext)
                            {
                                return FittingState.LeftContext;
                            }
                            break;
                        default:
                            break;
                    }
                }
                return null;
            }
        }

        public virtual FittingSide CurrentSide
        {
            // Reads and writes the model's CurrentSide, which is separate from this instance's
            // Side.
            get { return FittingState.CurrentSide; }
            set { FittingState.CurrentSide = value; }
        }

        /// <summary>
        /// Returns if the Graph Side is supported (whether it has a side context)
        /// </summary>
        public bool IsSideSupported
        {
            get
            {
                // A null AssociatedContext yields false through the null-coalescing default.
                return AssociatedContext?.IsValidContext ?? false;
            }
        }

        public bool IsAudiogramInSitu
        {
            // Both audiogram queries pass Side straight to the data manager instead of going
            // through AssociatedContext.
            get { return FittingState.FittingDataManager.GetIsAudiogramInSitu(Side); }
        }

        public bool IsAudiogramValid
        {
            get { return FittingState.FittingDataManager.IsAudiogramValid(Side); }
        }
        public RealTimePresentationMediator RealTimePresentationMediator
        {
            get { return Controller.RealTimePresentationMediator; }
        }

        public AudiogramCurveVisibilityManager CreateAudiogramCurveVisibilityManager(IAudiogramCurvesVisibilityUpdatesClient updatesClient, bool onFittingReport)
        {
            // Built from the controller's display-mode and real-time mediators plus this side's
            // instrument. The method is not virtual, so both subclasses create the same manager.
            return new AudiogramCurveVisibilityManager(updatesClient, Controller.GraphDisplayModeMediator, RealTimePresentationMediator, FittingState.FittingDataManager.Instruments[Side], onFittingReport);
        }

        public virtual IVirtualHearingAid VirtualHearingAid
        {
            // Read through Controller.FittingModel.SideContexts rather than AssociatedContext, so
            // no IsValidContext filter is applied.
            get { return Controller.FittingModel.SideContexts[Side].VirtualHearingAid; }
        }

        public bool IsOpenEar
        {
            // This and the following instrument properties dereference AssociatedContext without a
            // null check, so they expect IsSideSupported to be true.
            get { return AssociatedContext.FittingInstrument.AcousticOptionSideManager.IsOpenEar; }
        }


        public bool IsCurrentPresetEnabled
        {
            // Returns false on an invalid context before IsCurrentPresetEnabled is consulted.
            get { return AssociatedContext.IsValidContext && AssociatedContext.IsCurrentPresetEnabled; }
        }

        public bool CanCommunicateWithLiveInstrument
        {
            get { return AssociatedContext.FittingInstrument.CanCommunicateWithLiveInstrument; }
        }

        public bool IsSideFromCloud
        {
            get
            {
                // True only for instruments whose Source is Cloud; any other source gives false.
                return AssociatedContext.FittingInstrument.Source == FittingInstrumentSource.Cloud;
            }
        }

        /// <summary>
        /// Gets the current preset index.
        /// </summary>
        /// <value>The index of the current preset.</value>
        public int CurrentPresetIndex
        {
            get { return AssociatedContext.FittingInstrument.CurrentPresetIndex; }
        }

        /// <summary>
        /// Returns the supplied frequencies which are not in the ATL.
        /// This is needed by the Graph control to either ignore, or
        /// explicity plot frequencies, where we have no audiogram data
        ///
        /// This is used in UnBoundTango scenarios
        /// </summary>
        /// <param name="frequencies">The frequencies for which we want to query</param>
        /// <returns></returns>
        public IEnumerable<int> GetFrequenciesNotContainedInRawATLCurve(IEnumerable<int> frequencies)
        {
            // With no audiogram, or no air-conduction thresholds, every supplied frequency counts
            // as missing and the input is returned unchanged. Otherwise the result is a lazy
            // filter that checks the curve each time it is enumerated. Example: inputs {250, 500,
            // 8000} with thresholds stored at 250 and 500 give {8000}.
            if (AssociatedContext.FittingInstrument.Audiogram == null)
            {
                return frequencies;
            }

            AudiogramSpectrum curve = AssociatedContext.FittingInstrument.Audiogram.AirConductionThresholds;
            if (curve == null)
            {
                return frequencies;
            }

            return frequencies.Where(o => curve.ContainsKey(o) == false);
        }

        public Spectrum ATLSpectrum
        {
            get { return CommonFittingDataFunctions.GetAirThresholdSpectrumForDisplay(AssociatedContext.FittingInstrument); }
        }

        public Spectrum UCLSpectrum
        {
            get
            {
                // For the Dslio5Rule formula with targets available, the UCL is taken from the Max
                // input-level target curve, and that curve's frequency keys become the spectrum
                // definition. Otherwise the audiogram manager translates the measured UCL for
                // display. TargetCurves is rebuilt on every read, so the null test and the
                // indexing each build their own copy.
                if (AssociatedContext.FittingInstrument.ModelAndTargetParameters.FittingFormula == FittingFormulaName.Dslio5Rule &&
                    (TargetCurves != null))
                {
                    SortedList<int, double> uclSpectrumFromTarget = TargetCurves[InputLevelCategory.Max];

                    return new Spectrum(uclSpectrumFromTarget.Values, new SpectrumDefinition(uclSpectrumFromTarget.Keys));
                }
                return AudiogramManager.Instance.TranslateAudiogramCurveForFittingDisplay(AudiogramManager.AudiogramCurveType.UCL, AssociatedContext.FittingInstrument);
            }
        }

        public Spectrum GetAudiogramSpectrum(AudiogramManager.AudiogramCurveType audiogramCurveType)
        {
            // Threshold maps to ATLSpectrum. UCL and any other value fall through to UCLSpectrum.
            switch (audiogramCurveType)
            {
                case AudiogramManager.AudiogramCurveType.Threshold:
                    return ATLSpectrum;

                case AudiogramManager.AudiogramCurveType.UCL:
                default:
                    return UCLSpectrum;
            }
        }

        public bool BinauralCircuitsIncompatible
        { get { return FittingState.BinauralCircuitsIncompatible; } }

        public bool WasSideOriginallyLive
        { get { return AssociatedContext.WasSideOriginallyLive; } }

        public bool IsFittingInstrumentSourceLive
        { get { return AssociatedContext.ContextInitializeInstrumentSource == FittingInstrumentSource.Live; } }

        /// <summary>
        /// Uses the model's current context, not this side's context. It gives NotLoaded when that
        /// context is absent or is not an ISideFittingContext.
        /// </summary>
        public FittingInstrumentSource ContextInitializeCondition
        { get { return (FittingState.CurrentContext as ISideFittingContext)?.ContextInitializeInstrumentSource ?? FittingInstrumentSource.NotLoaded; } }

        public void AddTrackedObjectToController(object objectToTrack, DisposalRule disposalRule)
        {
            Controller.AddTrackedObject(objectToTrack, disposalRule);
        }

        public bool CanShowFDAWarning
        {
            // The FDA warning is allowed in every display type except FrequencyGain.
            get { return Controller.GraphDisplayModeMediator.CurrentGraphDisplayType != GraphDisplayType.FrequencyGain;  }
        }

        public abstract string XAxisLabelValue { get; }

        public abstract int CurrentMemoryIndex { get; set; }

        public abstract string YAxisLabelValue { get; }

        public abstract string ConnectionStatusWatermarkText { get; }

        public abstract bool IsDirectionalOnly { get; }

        public virtual Dictionary<InputLevelCategory, SortedList<int, double>> TargetCurves
        {
            get
            {
                // Null when the side has no valid context. Otherwise a new dictionary is built
                // from the instrument's target on each read, with the instrument's open-ear flag
                // passed along.
                if (AssociatedContext == null)
                {
                    return null;
                }
                return CommonFittingDataFunctions.GetDisplaySpectrumsFromTarget(AssociatedContext.FittingInstrument.Target, AssociatedContext.FittingInstrument.AcousticOptionSideManager.IsOpenEar);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the UCL should be pulled from the target, or from the
        /// measured audiogram in the fitting.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show UCL from target]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowUCLFromTarget
        {
            get
            {
                // Uses the same Dslio5Rule test as UCLSpectrum but without its TargetCurves null
                // check, so this can be true while UCLSpectrum falls back to the audiogram.
                return AssociatedContext.FittingInstrument.ModelAndTargetParameters.FittingFormula == FittingFormulaName.Dslio5Rule;
            }
        }

        public bool IsUCLMeasured
        {
            get
            {
                // True only when an audiogram exists and its UncomfortableLevel collection holds
                // at least one entry. A null audiogram, or a null or empty UCL, yields false.
                return (AssociatedContext.FittingInstrument.Audiogram?.UncomfortableLevel != null &&
                    AssociatedContext.FittingInstrument.Audiogram.UncomfortableLevel.Count > 0);
            }
        }

        public void CalculateAutoCenterVerifyLoudness(bool softVisible, bool averageVisible, bool loudVisible, bool maxOutputVisible)
        {
            // Unlike the CalculateAutoCenter overloads, this ignores the graph display mode and
            // always uses the VerifyLoudnessSpectrums strategy. Its model input is built from
            // FittingState.CurrentPresetIndex whenever the delegate is invoked.
            var autoCenterStrategy = FittingState.CalculateAutoCenterStrategy<VerifyLoudnessSpectrums>(() =>  MecoModelInputTypeExtensions.ToMecoModelInputSource(FittingState.CurrentPresetIndex));

            var response_visibilityCriteria = new AutoCenterResponseVisibilityCriteria(softVisible, averageVisible, loudVisible, maxOutputVisible);
            // The bounds are read only after ApplyCriteriaRules, so they reflect the visibility
            // flags passed in.
            autoCenterStrategy.ApplyCriteriaRules(response_visibilityCriteria);
            _centeredYAxisMin = autoCenterStrategy.YAxisMin;
            _centeredYAxisMax = autoCenterStrategy.YAxisMax;
        }

        public int CenteredYAxisMax
        {
            get { return _centeredYAxisMax; }
        }

        public int CenteredYAxisMin
        {
            get { return _centeredYAxisMin; }
        }

        public bool SupportsFeature(FittingFeatures feature)
        {
           return FittingState.SupportsFeature(feature);
        }

        /// <summary>
        /// Picks one of four spectrum types from two mediator flags: multi-curve versus single
        /// curve, then gain versus output. Example: ShowingMultiCurve true with ShowingGain false
        /// selects ModelMultispectrumOutputSpectrums. The getModelInput delegate is passed through
        /// untouched.
        /// </summary>
        public AutoCenterStrategyBase GetAutoCenterStrategy(Func<MecoModelInputSource> getModelInput)
        {
            AutoCenterStrategyBase autoCenterStrategy;

            if (Controller.GraphDisplayModeMediator.ShowingMultiCurve)
            {
                if (Controller.GraphDisplayModeMediator.ShowingGain)
                {
                   autoCenterStrategy = FittingState.CalculateAutoCenterStrategy<ModelMultispectrumGainSpectrums>(getModelInput);
                }
                else
                {
                   autoCenterStrategy = FittingState.CalculateAutoCenterStrategy<ModelMultispectrumOutputSpectrums>(getModelInput);
                }
            }
            else
            {
                if (Controller.GraphDisplayModeMediator.ShowingGain)
                {
                    autoCenterStrategy = FittingState.CalculateAutoCenterStrategy<ModelGainSpectrums>(getModelInput);
                }
                else
                {
                    autoCenterStrategy = FittingState.CalculateAutoCenterStrategy<ModelOutputSpectrums>(getModelInput);
                }
            }

            return autoCenterStrategy;
        }

        /// <summary>
        /// Nothing to release at this level. StandardGraphingData overrides this to remove its
        /// event subscriptions before calling the base.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion // //Properties
    }
}
