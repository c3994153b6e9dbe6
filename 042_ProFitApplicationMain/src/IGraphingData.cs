/*
 * Declares everything a fitting graph reads for one side of a fitting: state flags, target curves
 * keyed by input level and frequency, ATL and UCL spectra, axis labels and limits, and factories
 * for curve visibility managers. Because it extends INotifyPropertyChanged, graph consumers bind
 * to these properties and depend on implementers raising PropertyChanged whenever a value changes.
 * Side, CurrentSide and CurrentMemoryIndex are the only settable members; every other member is
 * read-only to a consumer. Whoever creates an implementation owns it and must call Dispose.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.MVC;
using ProFit.Application.Main.RealTimeCapture;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Consumers see only these members, so any new data a graph needs must be added here and to
    /// every implementation. The disposal and change-notification duties come with the two base
    /// interfaces.
    /// </summary>
    public interface IGraphingData : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// True if the graphical response curves are directional only, in which case no knee points should be shown
        /// </summary>
        bool IsDirectionalOnly { get; }

        /// <summary>
        /// True if the side is supported in the fitting, or false if it is not. If false, no graph data is shown.
        /// Unsupported sides can occur when fitting in a mono case
        /// </summary>
        bool IsSideSupported { get; }

        /// <summary>
        /// Gets a dictionary of target curves for each major input level category from 40 - 80, where
        /// each value is a sorted list keyed by frequency
        /// </summary>
        Dictionary<InputLevelCategory, SortedList<int, double>> TargetCurves { get; }

        /// <summary>
        /// If True the UCL curve shouldn't be from the audiogram, but from the targets
        /// </summary>
        bool ShowUCLFromTarget { get; }

        /// <summary>
        /// If True the UCL curve should be calculated, otherwise it is estimated
        /// </summary>
        bool IsUCLMeasured { get; }

        /// <summary>
        /// Gets the Virtual Hearing Aid of the DORMEREX dll.
        /// </summary>
        IVirtualHearingAid VirtualHearingAid { get; }

        /// <summary>
        /// The Side of instruments currently displayed in the fitting
        /// </summary>
        Side Side { get; set; }

        /// <summary>
        /// Second settable side, typed as FittingSide rather than Side; elsewhere a Side is turned
        /// into a FittingSide with SideConversions.ToFittingSide. Anyone setting one of the two
        /// must check how an implementation relates it to the other, since nothing in this contract
        /// ties them together.
        /// </summary>
        FittingSide CurrentSide
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the X Axis title value.
        /// </summary>
        string XAxisLabelValue { get; }

        /// <summary>
        /// Gets the Y Axis title value.
        /// </summary>
        string YAxisLabelValue { get; }

        /// <summary>
        /// If True, the audiogram currently displayed on the fitting graph is the insitu, otherwise its the REM-7
        /// </summary>
        bool IsAudiogramInSitu { get; }

        /// <summary>
        /// If True, the currently displayed audiogram is an open ear aadiogram
        /// </summary>
        bool IsOpenEar { get; }

        /// <summary>
        /// Gets a bool indicating if the instrument is in a preset that is enabled.
        /// </summary>
        bool IsCurrentPresetEnabled { get; }

        /// <summary>
        /// Gets whether the current fitting instrument source (real instrument or simulator) can communicate with
        /// a real instrument and also whether it currently is.
        /// </summary>
        bool CanCommunicateWithLiveInstrument { get; }

        /// <summary>
        /// Gets whether the current Audiogram is valid if the curent instrument source is a simulator.
        /// </summary>
        bool IsAudiogramValid { get; }

        /// <summary>
        /// Gets whether the current side is from cloud
        /// </summary>
        bool IsSideFromCloud { get; }

        /// <summary>
        /// Gets a value indicating the current memory setting for the Virtual Hearing Aid Instance.
        /// </summary>
        int CurrentMemoryIndex { get; set; }

        /// <summary>
        /// Gets a value indicating the current preset setting for the Virtual Hearing Aid Instance.
        /// </summary>
        int CurrentPresetIndex { get; }

        /// <summary>
        /// Calculates the ATL from the graphical response curves and then caches the result in the ATLSepctrum property
        /// </summary>
        Spectrum ATLSpectrum { get; }

        /// <summary>
        /// Calculates the UCL and caches the result in the UCLSpectrum property
        /// </summary>
        Spectrum UCLSpectrum { get; }

        /// <summary>
        /// Returns the audiogram spectrum for the requested AudiogramManager curve type; the caller
        /// chooses the curve, unlike ATLSpectrum and UCLSpectrum, which take no argument.
        /// </summary>
        Spectrum GetAudiogramSpectrum(AudiogramManager.AudiogramCurveType audiogramCurveType);
        /// <summary>
        /// Takes a set of candidate frequencies and returns frequencies as a sequence of ints;
        /// callers should pass the full set they plan to plot, since the result depends on the raw
        /// ATL curve rather than on ATLSpectrum.
        /// </summary>
        IEnumerable<int> GetFrequenciesNotContainedInRawATLCurve(IEnumerable<int> frequencies);

        /// <summary>
        /// Gets the watermark text shown on the graph for the current connection status of the fitting instrument. Example
        /// values include Simulated, Remote, Local
        /// </summary>
        string ConnectionStatusWatermarkText { get; }

        /// <summary>
        /// True if the instrmuents in the binaural fitting are incompatible, otherwise False when the circuits are compatible
        /// </summary>
        bool BinauralCircuitsIncompatible { get; }

        /// <summary>
        /// Updates the current audiogram based on computed auto center values.
        /// </summary>
        void CalculateAutoCenter(Func<MecoModelInputSource> getModelInput);

        /// <summary>
        /// Updates the current audiogram based on computed auto center values.
        /// </summary>
        void CalculateAutoCenter(bool softVisible, bool averageVisible, bool loudVisible, bool maxOutputVisible, Func<MecoModelInputSource> getModelInput);

        /// <summary>
        /// Updates the current audiogram based on computed auto center values.
        /// </summary>
        void CalculateAutoCenterVerifyLoudness(bool softVisible, bool averageVisible, bool loudVisible, bool maxOutputVisible);

        /// <summary>
        /// Gets the YAxisMax value from the audiogram decorator.
        /// </summary>
        int CenteredYAxisMax { get; }

        /// <summary>
        /// Gets the YAxisMin value from the audiogram decorator.
        /// </summary>
        int CenteredYAxisMin { get; }

        /// <summary>
        /// Returns true if the side was originally read from a live instrument
        /// </summary>
        bool WasSideOriginallyLive { get; }

        /// <summary>
        /// Gets whether the current fitting instrument source (real instrument or simulator) is a live instrument.
        /// </summary>
        bool IsFittingInstrumentSourceLive { get; }

        /// <summary>
        /// Hands an object and a DisposalRule on to a controller; the rule, not the caller, then
        /// governs when the tracked object is disposed, so callers should not dispose it themselves
        /// unless the rule allows it.
        /// </summary>
        void AddTrackedObjectToController(object objectToTrack, DisposalRule disposalRule);

        /// <summary>
        /// True if the "not verified with FDA approved gain prescriptive targets? Click OK to continue." warning message can be shown.
        /// Always False if the warning was previously shown for the current fitting with the current gain strength, otherwise True
        /// </summary>
        bool CanShowFDAWarning { get; }

        /// <summary>
        /// Adds a delegate that will fire when another instrument has been involved in a fitting operation on (typically after write operations)
        /// </summary>
        void AddDeferredActionToBinauralFittingDataChangedEvent(BinauralFittingDataChangedEventArgs.DeferredFunction function);

        /// <summary>
        /// Checks whether the fitting instrument source (real instrument or simulator) supports a specified fitting feature.
        /// </summary>
        /// <param name="feature"> Feature to check whether it is supported.</param>
        /// <returns> Whether the feature is supported by the Virtual Hearing Aid.</returns>
        bool SupportsFeature(FittingFeatures feature);

        /// <summary>
        /// Gets the RealTimePresentationMediator.
        /// </summary>
        RealTimePresentationMediator RealTimePresentationMediator { get; }

        /// <summary>
        /// Creates a visibility manager for the response curves that reports changes through the
        /// given updates client; onFittingReport selects the fitting report context instead of the
        /// live graph. Unlike the audiogram factory below, it returns an interface rather than a
        /// concrete class.
        /// </summary>
        IResponseCurvesVisibilityManager CreateResponseCurvesVisibilityManager(IResponseCurvesVisibilityUpdatesClient updatesClient, bool onFittingReport);

        /// <summary>
        /// Creates an instance of audiogram curve visibility manager.
        /// </summary>
        /// <param name="updatesClient"> Updater object implementing this interface.</param>
        /// <param name="onFittingReport"> Attribute to specify a fitting report context.</param>
        AudiogramCurveVisibilityManager CreateAudiogramCurveVisibilityManager(IAudiogramCurvesVisibilityUpdatesClient updatesClient, bool onFittingReport);

        /// <summary>
        /// Same shape as the response curves factory, but for target curves; it returns a manager
        /// bound to the given target curves updates client.
        /// </summary>
        ITargetCurvesVisibilityManager CreateTargetCurvesVisibilityManager(ITargetCurvesVisibilityUpdatesClient updatesClient, bool onFittingReport);

        /// <summary>
        /// Unlike the other factories, it takes no onFittingReport flag, so the caller cannot
        /// request a fitting report context for input stimulus curves through this call.
        /// </summary>
        IInputStimulusCurvesVisibilityManager CreateInputStimulusCurvesVisibilityManager(IInputStimulusCurvesVisibilityUpdatesClient updatesClient);
    }
}
