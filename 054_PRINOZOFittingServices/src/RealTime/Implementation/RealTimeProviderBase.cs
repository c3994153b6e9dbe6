using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.Fitting.Services.RealTime.Implementation
{
    /// <summary>
    /// This base class provides common functionality for user controls that display a real-time view.
    /// </summary>
    public class RealTimeProviderBase
    {
        /// <summary>
        /// Provides access to the electro-acoustic model spectrum.
        /// </summary>
        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider;
        /// <summary>
        /// Service used for converting aided responses into non-acoustic aided responses with/without OVE using master curves.
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        private readonly IChannelConfiguration _channelConfiguration;

        /// <summary>
        /// The spectrum definition for the input spectrum.
        /// </summary>
        private readonly Lazy<SpectrumDefinition> _inputSpectrumDefinition;

        /// <summary>
        /// Reference level the device's raw real-time data is expressed against; it is also used as
        /// the flat test level for the input spectrum and as the stimulus level of the acoustic
        /// conversion.
        /// </summary>
        private readonly double realTimeDataInputLevel = 50d;

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeProviderBase"/> class.
        /// </summary>
        public RealTimeProviderBase(IChannelConfiguration channelConfiguration)
        {
            _channelConfiguration = channelConfiguration;
            // Lazy because _modelSpectrumProvider is filled by dependency injection after
            // construction; reading it here in the constructor would see null.
            _inputSpectrumDefinition = new Lazy<SpectrumDefinition>(
                () => _modelSpectrumProvider.GetInputSpectrumDefinition());
        }

        /// <summary>
        /// Gets or sets the  electro-acoustic model this provider should use.
        /// </summary>
        [NeedsDependency]
        protected IElectroAcousticModel ElectroAcousticModel { get; private set; }

        /// <summary>
        /// Calculates the input and output per channel.
        /// </summary>
        /// <param name="couplerMode">The coupler mode.</param>
        /// <param name="formula">The fitting formula.</param>
        /// <param name="estimatedInputLevel">The estimated input level.</param>
        /// <param name="gainPerChannel">The gain per channel.</param>
        /// <param name="presetIndex">The preset index.</param>
        /// <param name="inputLevels">The calculated input levels per channel.</param>
        /// <param name="outputLevels">The calculated output levels per channel.</param>
        protected void CalculateInputOutputLevels(
            CouplerMode couplerMode,
            FittingFormulaName formula,
            IReadOnlyList<double> estimatedInputLevel,
            IReadOnlyList<double> gainPerChannel,
            int presetIndex,
            out double[] inputLevels,
            out double[] outputLevels)
        {
            // One IntermediateModelData instance is threaded by ref through every model step, so
            // the steps below must keep this order: each step can read what the earlier steps
            // stored.
            var intermediateModelData = new IntermediateModelData();

            // Each ProcessTowardsX call has side effects on the received IntermediateModelData structure.
            var microphoneOutput = CalculateMicrophoneOutputFromInput(
                estimatedInputLevel, presetIndex, ref intermediateModelData);

            var receiverInput = CalculateFromMicrophoneOutputToReceiverInput(
                microphoneOutput, gainPerChannel, presetIndex, ref intermediateModelData);

            // This step needs the microphone output computed above, not the receiver input.
            var microphoneInputBspl = GetMicrophoneInputIndBspl(
                microphoneOutput, presetIndex, ref intermediateModelData);
            var receiverOutputBspl = GetReceiverOutputIndBspl(
                receiverInput, presetIndex, ref intermediateModelData);

            double[] inputLevelsTemp, outputLevelsTemp;
            // This step turns the two per-frequency spectra into per-channel levels, indexed by
            // real-time data channel.
            CalculateInputOutputLevelsInternal(
                microphoneInputBspl,
                receiverOutputBspl,
                out inputLevelsTemp,
                out outputLevelsTemp);

            // The flag is passed as false, so the acoustic conversion always runs with
            // isNonAcousticEnvironment off for real-time data.
            outputLevelsTemp = ApplyCorrectionsForRealTimeData(
                couplerMode,
                formula,
                false,
                inputLevelsTemp,
                outputLevelsTemp);

            // Virtual fitting gives user an option to use a different input spectrum than firmware/hearing aid.
            // The split between IIS/AGCi/OUT/ INT doesn't change.
            // Workaround is to output the firmware spectrum (broadband 24 channel) -3dB; assuming the latest input level.
            // This is an identical solution to what we chose to do for EAR, because REIG is also going into the Meco model.
            for (int i = 0; i < inputLevelsTemp.Length; ++i)
            {
                // Every channel is shifted by the same amount.
                inputLevelsTemp[i] -= 3.0;
                outputLevelsTemp[i] -= 3.0;
            }

            inputLevels = inputLevelsTemp;
            outputLevels = outputLevelsTemp;
        }

        protected Spectrum CalculateMicrophoneOutputFromInput(
            IReadOnlyList<double> estimatedInputLevel, int presetIndex, ref IntermediateModelData intermediateModelData)
        {
            var inputSource = MecoModelInputTypeExtensions.ToMecoModelInputSource(presetIndex);

            var input = new Spectrum(estimatedInputLevel, _modelSpectrumProvider.GetMECOSpectrumDefinition());
            return ElectroAcousticModel
                .GetComponent<IModelCalculations>()
                .GetModelCalculation(ModelCalculationType.MicrophoneInput)
                .ProcessTowardsEar(input, inputSource, ref intermediateModelData);
        }

        /// <summary>
        /// Given the output from the microphone DSP, calculates the input to the receiver DSP. This is the sum of the
        /// channel FRTF and the digital REIG curves.
        /// </summary>
        /// <param name="micOutput">The output of the microphone DSP.</param>
        /// <param name="gainPerChannel">The gain embedded in the digital REIG implementation.</param>
        /// <param name="presetIndex">The index of the active preset.</param>
        /// <param name="intermediateModelData">The intermediate model data.</param>
        /// <returns>The input to the receiver DSP.</returns>
        protected Spectrum CalculateFromMicrophoneOutputToReceiverInput(Spectrum micOutput,
            IReadOnlyList<double> gainPerChannel, int presetIndex, ref IntermediateModelData intermediateModelData)
        {
            var inputSource = MecoModelInputTypeExtensions.ToMecoModelInputSource(presetIndex);
            var modelCalculations = ElectroAcousticModel.GetComponent<IModelCalculations>();

            // To the input of the frrt
            var calc = modelCalculations.GetModelCalculation(ModelCalculationType.ChannelFRRTFiltering);
            // The FRRT filtering output and the digital REIG response below are summed, so both
            // must come from the same microphone output and the same intermediate data.
            var channelFrrt = calc.ProcessTowardsEar(micOutput, inputSource, ref intermediateModelData);

            // We intentionally don't take into account volume offsets in digital REIG because of the
            // risk involved (Vgain can be quite large with open dome fittings).
            calc = modelCalculations.GetModelCalculation(ModelCalculationType.DigitalReig);
            // The per-channel gains are read against the fixed Broadband24 definition, so
            // gainPerChannel is expected to have one value per point of that definition.
            var digitalReig = new Spectrum(gainPerChannel, SpectrumDefinition.Broadband24);
            var digitalReigResponse = calc.ProcessTowardsEar(digitalReig, inputSource, ref intermediateModelData);

            // Input to Receiver DSPs = Sum of levels out of channel FRTF and through digital REIG.
            return channelFrrt + digitalReigResponse;
        }

        protected Spectrum GetReceiverOutputIndBspl(Spectrum receiverInput, int presetIndex, ref IntermediateModelData intermediateModelData)
        {
            var inputSource = MecoModelInputTypeExtensions.ToMecoModelInputSource(presetIndex);
            return ElectroAcousticModel
                .GetComponent<IModelCalculations>()
                .GetModelCalculation(ModelCalculationType.ReceiverOutput)
                .ProcessTowardsEar(receiverInput, inputSource, ref intermediateModelData);
        }

        protected Spectrum GetMicrophoneInputIndBspl(Spectrum micOutput, int presetIndex, ref IntermediateModelData intermediateModelData)
        {
            var inputSource = MecoModelInputTypeExtensions.ToMecoModelInputSource(presetIndex);

            // The raw data sensitivity is 50dB SPL.
            // This doesn't mean that the mic output is 50 dB, but its the input that the level values are based on.
            // Example: if the real-time data report level is 43 dB SPL for a channel and the raw data sensitivity is 50 dB SPL.
            // This means the input to the hearing aid, at the center frequency of that channel, is 43 dB below the reference level (0 dB SPL).
            var microphoneInput = new Spectrum(realTimeDataInputLevel, _inputSpectrumDefinition.Value);

            var modelCalculations = ElectroAcousticModel.GetComponent<IModelCalculations>();

            var microphoneInputBspl = modelCalculations
                .GetModelCalculation(ModelCalculationType.AcousticCoupling)
                .ProcessTowardsEar(microphoneInput, inputSource, ref intermediateModelData);

            // The model's input response is taken relative to the 50 dB test level and then
            // subtracted from micOutput. For example, if the model gives 56 dB, then 6 dB is
            // removed from micOutput at that frequency.
            return
                // This is the spectrum we always calculate.
                micOutput
                // Input spectrum, we don't always calculate this.
                - (microphoneInputBspl - realTimeDataInputLevel);
        }

        protected void CalculateInputOutputLevelsInternal(Spectrum microphoneInputBspl, Spectrum receiverOutputBspl, out double[] inputLevelsTemp, out double[] outputLevelsTemp)
        {
            // Each band's Index selects its slot in the result arrays, so indices must lie between
            // 0 and Count - 1. A slot whose index is not used by any band stays at 0.
            var totallyRockingBands = _channelConfiguration.RealTimeDataChannels;

            var channels = totallyRockingBands.Count;
            outputLevelsTemp = new double[channels];
            inputLevelsTemp = new double[channels];

            foreach (var band in totallyRockingBands)
            {
                double inputPower = 0;
                double outputPower = 0;
                // Bands are half-open: the lower edge is included and the upper edge is excluded,
                // so a frequency exactly on a shared edge is counted once.
                foreach (var frequency in _inputSpectrumDefinition.Value.Frequencies.Where(
                            f => f >= band.LowFrequency && f < band.HighFrequency))
                {
                    // Levels are summed as power, not as dB. For example, two frequencies at 60 dB
                    // give 10·log10(2·10^6) ≈ 63 dB.
                    inputPower += Math.Pow(10, microphoneInputBspl[frequency] / 10.0);
                    outputPower += Math.Pow(10, receiverOutputBspl[frequency] / 10.0);
                }

                // If a band contains no model frequencies, the power stays 0 and Log10 returns
                // negative infinity for that channel.
                inputLevelsTemp[band.Index] = 10 * Math.Log10(inputPower);
                outputLevelsTemp[band.Index] = 10 * Math.Log10(outputPower);
            }
        }

        /// <summary>
        /// Applies the corrections for realtime.
        /// </summary>
        /// <param name="couplerMode">The coupler mode.</param>
        /// <param name="formula">The formula.</param>
        /// <param name="isNonAcousticEnvironment">A value indicating whether arithmetic mean or onset is used.</param>
        /// <param name="inputLevels">The input levels.</param>
        /// <param name="outputLevels">The output levels.</param>
        protected double[] ApplyCorrectionsForRealTimeData(
            CouplerMode couplerMode,
            FittingFormulaName formula,
            bool isNonAcousticEnvironment,
            double[] inputLevels,
            double[] outputLevels)
        {
            //EAR is using the model input level here not the gui input level. This is accounted for in the table setup stage so we don't need to do anything here.
            if (couplerMode == CouplerMode.Acoustic)
            {
                // The channel center frequencies become the frequency axis here, so inputLevels
                // and outputLevels must be in channel order.
                var dataDefinition = new SpectrumDefinition(_channelConfiguration.RealTimeDataChannels.Select(x => x.ModelCenterFrequency));

                var inputData = new Spectrum(inputLevels, dataDefinition);

                var fittingSpectrum = new FittingSpectrum(
                    new Spectrum(outputLevels, dataDefinition),
                    inputData,
                    (int)realTimeDataInputLevel,
                    CouplerMode.RealEar,
                    InputStimulusType.PureToneSignal,
                    LevelUnit.Db);

                var acousticConversion = _acousticViewConversionService
                    .ConvertToRealEarAidedResponse(fittingSpectrum, formula, isNonAcousticEnvironment, null);

                // Only the acoustic coupler mode replaces the output levels; in every other mode
                // the output levels are returned unchanged. Input levels are never altered by this
                // method.
                return acousticConversion
                    .GetOutputSpectrum(Bandwidth.Broadband)
                    .Levels.AsArray();
            }

            return outputLevels;
        }
    }
}
