/*
 * Supplies max stable gain curves to a virtual hearing aid's feedback cancellation feature. It
 * holds six curves, one for each of three directionalities with the canceller off and on. The
 * curves are written through the indexer or all at once, and after each update the provider passes
 * itself to the feature with SetMaxStableGainModelInput. SetMaxStableGain derives the curves from
 * a caller's target gain margin, measured against the current margin between the modeled omni
 * FBC-off gain limit and the very soft speech gain. The setup methods use it to shape
 * feedback-potential conditions. InitializeFbc and ResetMaxStableGainAndFbcState set the
 * canceller's initialization state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs.Implementation;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    public class FakeDigitalMaxStableGainDataProvider : ModelInputFBCMaxStableGain
    {
        private readonly IChannelConfiguration _channelConfiguration;
        private readonly IFeedbackCancellationInitializationSetter _feedbackCancellationFeature;
        private readonly IMaxStableGainService _maxStableGainService;
        private readonly IModelingResponseService _modelingResponseService;
        private readonly IPotentialFeedbackService _potentialFeedbackService;
        private readonly SpectrumDefinition _spectrumDefinition;

        public FakeDigitalMaxStableGainDataProvider(IVirtualHearingAid virtualHearingAid)
        {
            // Get services and feature from virtual hearing aid
            _maxStableGainService = virtualHearingAid.GetComponent<IMaxStableGainService>();
            _modelingResponseService = virtualHearingAid.GetComponent<IModelingResponseService>();
            // Requires the feature to also implement IFeedbackCancellationInitializationSetter,
            // because every state change and curve push goes through that interface.
            _feedbackCancellationFeature = virtualHearingAid.GetComponent<IFeedbackCancellationFeature>() as IFeedbackCancellationInitializationSetter;
            _potentialFeedbackService = virtualHearingAid.GetComponent<IPotentialFeedbackService>();
            _channelConfiguration = virtualHearingAid.ChannelConfiguration;

            // Built from one model center frequency per firmware channel, so Count equals the
            // firmware channel count; flat curves and spectrum builders rely on this.
            _spectrumDefinition = new SpectrumDefinition(_channelConfiguration.MecoFirmwareChannels.Select(ch => ch.ModelCenterFrequency));
        }

        #region ModelInputFBCMaxStableGain Overrides

        /// <summary>
        /// Provides access to the internal max stable gain data
        /// </summary>
        public new IReadOnlyList<double> this[MaxStableGainType msgType]
        {
            get
            {
                // The indexer is declared new, so it is only used when the object is referenced as
                // this type. A type outside the six throws ArgumentOutOfRangeException.
                if (msgType == MaxStableGainType.OmniFbcOff)
                    return OmniOffMaxStableDigitalGainCurve;
                if (msgType == MaxStableGainType.OmniFbcOn)
                    return OmniOnMaxStableDigitalGainCurve;

                if (msgType == MaxStableGainType.DirectionalFbcOff)
                    return DirOffMaxStableDigitalGainCurve;
                if (msgType == MaxStableGainType.DirectionalFbcOn)
                    return DirOnMaxStableDigitalGainCurve;

                if (msgType == MaxStableGainType.HfDirectionalFbcOff)
                    return DirOffHighFrequencyMaxStableDigitalGainCurve;
                if (msgType == MaxStableGainType.HfDirectionalFbcOn)
                    return DirOnHighFrequencyMaxStableDigitalGainCurve;

                throw new ArgumentOutOfRangeException(nameof(msgType));
            }
            // Writing through the indexer does not notify the feature; callers push the curves
            // afterwards.
            set
            {
                if (msgType == MaxStableGainType.OmniFbcOff)
                    OmniOffMaxStableDigitalGainCurve = value;
                else if (msgType == MaxStableGainType.OmniFbcOn)
                    OmniOnMaxStableDigitalGainCurve = value;
                else if (msgType == MaxStableGainType.DirectionalFbcOff)
                    DirOffMaxStableDigitalGainCurve = value;
                else if (msgType == MaxStableGainType.DirectionalFbcOn)
                    DirOnMaxStableDigitalGainCurve = value;
                else if (msgType == MaxStableGainType.HfDirectionalFbcOff)
                    DirOffHighFrequencyMaxStableDigitalGainCurve = value;
                else if (msgType == MaxStableGainType.HfDirectionalFbcOn)
                    DirOnHighFrequencyMaxStableDigitalGainCurve = value;
                else
                    throw new ArgumentOutOfRangeException(nameof(msgType));

            }
        }
        #endregion


        #region Public Methods
        /// <summary>Sets FBC state as initially measured or initially calculated</summary>
        /// <param name="isFeedbackMeasured">Feedback Cancellation State</param>
        public void InitializeFbc(bool isFeedbackMeasured)
        {
            // True selects InitialMeasurements and false selects InitialCalculations;
            // gain-margin-dependent settings are then recalculated for every fitting preset.
            _feedbackCancellationFeature.FeedbackCancellerInitializationState = isFeedbackMeasured ? FeedbackCancellerInitializationState.InitialMeasurements : FeedbackCancellerInitializationState.InitialCalculations;
            _potentialFeedbackService.CalculateGainMarginImpactedSettingsForAllFittingPresets();
        }

        /// <summary>
        /// Resets max stable gain to 0's and sets FBC state as uninitialized.
        /// </summary>
        public void ResetMaxStableGainAndFbcState()
        {
            // One 0.0 per firmware channel, written to all six curves and pushed before the state
            // is set to Uninitialized.
            var openFitFlatSpectrum = Enumerable.Repeat(0.0, _spectrumDefinition.Count).ToList();
            UpdateMaxStableGainToValue(openFitFlatSpectrum);
            _feedbackCancellationFeature.FeedbackCancellerInitializationState = FeedbackCancellerInitializationState.Uninitialized;
        }

        /// <summary>
        /// Sets each MSG- according to given function, and then normalizes to VSIS.
        /// </summary>
        /// <param name="getTargetGainMargin">The get target gain margin.</param>
        /// <param name="presetIndex">Index of the preset.</param>
        public void SetMaxStableGain(Func<MaxStableGainType, Spectrum> getTargetGainMargin, int presetIndex = 0)
        {
            // Sets all six curves to 1 dB per channel and pushes them, so the following spectrum
            // query runs after this baseline is in place instead of earlier curves.
            UpdateMaxStableGainToValue(Enumerable.Repeat(1, _spectrumDefinition.Count).Select(x => (double)x).ToList());

            var osisSpectrum = _maxStableGainService.GetSpectrum(MaxStableGainType.OmniFbcOff, false, presetIndex, CouplerMode.Test);
            // The very soft gain is interpolated onto the omni spectrum's frequencies, so the
            // subtraction lines up point by point.
            var vsisSpectrum = GetVerySoftSpectrum(presetIndex).AdaptWithInterpolation(osisSpectrum.Definition);
            
            var gainMarginSpectrum = osisSpectrum - vsisSpectrum;

            // 3 directionalities times 2 canceller states gives six curve types, each written
            // once.
            foreach (var directionality in EnumerableDirectionalities())
            {
                foreach (var fbcOn in EnumerableFbcStatus())
                {
                    var msgType = MaxStableGainType.GetType(directionality, fbcOn);
                    // Target margin minus current margin. For example, a target of 4 dB where the
                    // current margin is 10 dB gives -6.
                    var msgSpectrum = getTargetGainMargin(msgType).AdaptWithInterpolation(gainMarginSpectrum.Definition) - gainMarginSpectrum;
                    // Averaged and rounded per firmware channel, so -6.4 becomes -6.
                    FilterSpectrumToFirmwareChannels(ref msgSpectrum, vals => vals.Average());
                    this[msgType] = msgSpectrum.Values.Select(d => d + 1).ToList(); // Need to add back in 1 dB of headroom to prevent gain reduction to below user-desired gain
                }
            }
            // Pushed once, after all six curves are written.
            _feedbackCancellationFeature.SetMaxStableGainModelInput(this);
        }


        public Spectrum CalculateMaxStableGainSpectrum()
        {
            // Always reads preset 0, omni, canceller off, in test coupler mode.
            return _maxStableGainService.GetSpectrum(MaxStableGainType.OmniFbcOff,false, 0, CouplerMode.Test);
        }

        public void UpdateMaxStableGainToSpectrum(Spectrum value)
        {
            // With no type given, all six curves receive the spectrum's values in its own order.
            UpdateMaxStableGainToValue(value.ValuesList, null);
        }

        #endregion


        #region Public Methods for Setting Up Conditions for Feedback Potential

        public void SetMaxStableGainToCauseNoFeedbackPotential(int presetIndex = 0, MaxStableGainDirectionality? directionality = null)
        {
            SetMaxStableGain((msgType) =>
            {
                // Every curve type gets the same target, built with an offset of 1 at every
                // frequency.
                return new SimpleSpectrumBuilder(_spectrumDefinition).AddOffsetEverywhere(1).Build();
            }, presetIndex);
        }

        public void SetupFeedbackPotentialCondition(MaxStableGainDirectionality directionality,
            bool existsInMfmFbcOffChannels, bool existsInMfmFbcOnChannels, bool existsInOtherFbcChannels, bool addGainMarginToUnaffectedChannels = true, int presetIndex = 0)
        {
            SetMaxStableGainToCauseNoFeedbackPotential(presetIndex, directionality);
            SetMaxStableGain(msgType =>
            {
                var spectrumBuilder = new SimpleSpectrumBuilder(_spectrumDefinition);
                // The FBC-off curves get the MFM offsets 5 and 12 and the FBC-on curves get 2 and
                // 5, each only when its flag is set.
                if (existsInMfmFbcOffChannels && !msgType.IsFeedbackCancellerOn)
                    spectrumBuilder = spectrumBuilder.AddOffsetsToMfm(5, 12);
                if (existsInMfmFbcOnChannels && msgType.IsFeedbackCancellerOn)
                    spectrumBuilder = spectrumBuilder.AddOffsetsToMfm(2, 5);
                // Offsets 4, 2, 8, 1, 4 go to channels 8, 10, 12, 16, 22 respectively, for every
                // curve type.
                if (existsInOtherFbcChannels)
                    spectrumBuilder = spectrumBuilder.AddOffsetToChannels(new double[] { 4, 2, 8, 1, 4 }, new [] { 8, 10, 12, 16, 22 });
                // The remaining channels get a target of -5 when the margin flag is set, or -1
                // otherwise.
                int unaffectedChannelsDelta = addGainMarginToUnaffectedChannels ? -5 : -1;
                spectrumBuilder = spectrumBuilder.AddTargetElsewhere(unaffectedChannelsDelta);
                return spectrumBuilder.Build();
            
            }, presetIndex);
        }

        #endregion


        #region Private Helper Methods

        /// <summary>
        /// For each firmware channel, collects the spectrum points whose frequency lies in the
        /// inclusive Low to High range and aggregates them, using 0 when none fall inside. The
        /// result is rounded half away from zero (2.5 becomes 3, -2.5 becomes -3) and keyed by
        /// display center frequency. Two channels with the same display center make Add throw. The
        /// caller's spectrum is replaced through ref, and the dictionary's Keys and Values
        /// enumerate in matching order.
        /// </summary>
        private void FilterSpectrumToFirmwareChannels(ref Spectrum inputSpectrum, 
            Func<IEnumerable<double>, double> aggregateFunc)
        {
            var subChannelLevels = new Dictionary<int, double>();
            foreach (var channel in _channelConfiguration.MecoFirmwareChannels)
            {
                var runningChannelMsg = inputSpectrum.Where(t => t.Key >= channel.LowFrequency && t.Key <= channel.HighFrequency)
                    .Select(t => t.Value)
                    .DefaultIfEmpty(0);
                var runningAggregate = aggregateFunc(runningChannelMsg);
                subChannelLevels.Add(channel.DisplayCenterFrequency, Math.Round(runningAggregate, 0, MidpointRounding.AwayFromZero));
            }
            inputSpectrum = new Spectrum(subChannelLevels.Values, new SpectrumDefinition(subChannelLevels.Keys));
        }

        private Spectrum GetVerySoftSpectrum(int presetIndex)
        {
            // Takes the first response entry whose key falls in the very soft input category;
            // First throws InvalidOperationException if there is none.
            var vsisModeledResponse = _modelingResponseService.GetModeledResponse(presetIndex, new[] { 1 }, CouplerMode.Test, LevelUnit.Gain, InputStimulusType.Speech);
            var vsisMic1Spectrum =
                vsisModeledResponse.First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.VerySoft)
                    .Value;
            return vsisMic1Spectrum;
        }


        /// <summary>Sets all MSG values to the given value.</summary>
        /// <param name="value">Value all max stable gain values will be set to</param>
        /// <param name="msgType">Gain curve type to set.</param>
        private void UpdateMaxStableGainToValue(IReadOnlyList<double> value, MaxStableGainType msgType = null)
        {
            // With a type, only that curve changes; with null, all six share the same list. Either
            // way the feature is notified.
            if (msgType != null)
                this[msgType] = value;
            else
            {
                OmniOffMaxStableDigitalGainCurve = value;
                OmniOnMaxStableDigitalGainCurve = value;
                DirOffMaxStableDigitalGainCurve = value;
                DirOnMaxStableDigitalGainCurve = value;
                DirOffHighFrequencyMaxStableDigitalGainCurve = value;
                DirOnHighFrequencyMaxStableDigitalGainCurve = value;
            }

            _feedbackCancellationFeature.SetMaxStableGainModelInput(this);
        }
        #endregion

        /// <summary>
        /// The order is Omni, Directional, then high-frequency directional, each combined with
        /// canceller off and then on.
        /// </summary>
        internal static IEnumerable<MaxStableGainDirectionality> EnumerableDirectionalities()
        {
            yield return MaxStableGainDirectionality.Omni;
            yield return MaxStableGainDirectionality.Directional;
            yield return MaxStableGainDirectionality.HighFrequencyDirectional;
        }

        internal static IEnumerable<bool> EnumerableFbcStatus()
        {
            yield return false;
            yield return true;
        }
    }
}
