/*
 * Turns requested environmental-detection parameter identifiers into per-channel values by running
 * calibration noise spectra through the electro-acoustic model. GenerateParameterValues matches
 * each identifier by name and picks a noise spectrum, a level offset and how many values to keep.
 * It adds the microphone location effect and hands the result to GetParameterValues. That method
 * converts the spectrum for the model, processes it towards the ear and regroups the MECO envelope
 * into 16 WOLA channels. The two noise spectra are built on first use and kept in backing fields,
 * so every call reuses the same instances.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;

namespace PRINOZO.VirtualFitting.ComponentFramework.Utils
{
	/// <summary>
	/// Holds no per-call state; its only fields are the two lazily built noise spectra, which are
	/// the same for every call.
	/// </summary>
	public class EnvironmentalDetectionParameterValueGenerator : IEnvironmentalDetectionParameterValueGenerator
	{
        /// <summary>
        /// The white noise test signal used during Environmental Detection Calibration bench.
        /// Taken from SOUND0003 C30233_Cal Specification file.
        /// </summary>
        private Spectrum _defaultNoiseInputSpectrum;

        /// <summary>
        /// The directional menu level white noise test signal used during Environmental Detection Calibration bench.
        /// Taken from SOUND0003 C30233_Cal Specification file.
        /// </summary>
        private Spectrum _directionalWindNoiseNoiseInputSpectrum;

        /// <summary>
        /// Get parameter values
        /// </summary>
        /// <param name="identifiersToGenerate">The identifiers to generate</param>
        /// <param name="acousticViewConversionDataProvider">Acoustic View Conversion Data Provider</param>
        /// <param name="fitDepth">Fit Depth</param>
        /// <param name="environmentalDetectionParameterIdentifierProvider">Environmental Detection Parameter Identifier Provider</param>
        /// <param name="electroAcousticModel">Electro Acoustic Model</param>
        /// <param name="channelConfiguration">Channel Configuration</param>
        /// <param name="hearingAidConfiguration">Hearing Aid Configuration</param>
        /// <returns>The calculated values in an Instrument Values collection</returns>
        public DigitalInstrumentValues GenerateParameterValues(IList<ParameterIdentifier> identifiersToGenerate, IAcousticViewConversionDataProvider acousticViewConversionDataProvider, FitDepth fitDepth, IEnvironmentalDetectionParameterIdentifierProvider environmentalDetectionParameterIdentifierProvider, IElectroAcousticModel electroAcousticModel, IChannelConfiguration channelConfiguration, IHearingAidConfiguration hearingAidConfiguration)
        {
            // Each matched identifier adds one entry; identifiers that match none of the branches
            // below get no entry.
            var debugInstruments = new DigitalInstrumentValues();

            // Computed once per call because it depends only on fitDepth and
            // hearingAidConfiguration, not on the identifier.
            Spectrum microphoneLocationEffect = acousticViewConversionDataProvider.GetMicrophoneLocationEffect(fitDepth, hearingAidConfiguration);

            // Matching is by Name, so an identifier whose name equals a provider identifier's name
            // is treated as that identifier.
            foreach (ParameterIdentifier identifier in identifiersToGenerate)
            {
                if (identifier.Name == environmentalDetectionParameterIdentifierProvider.MinimumMachineNoiseGainReductionLevel.Name)
                {
                    // The injection level is added to the noise spectrum as an offset; -3 lowers
                    // it and 27 in the next branch raises it.
                    double injectionLevel = -3;
                    // The microphone location effect is interpolated onto the noise spectrum's own
                    // frequency definition before the addition, so both are added frequency by
                    // frequency on the same points.
                    Spectrum customWhiteNoise = DefaultNoiseInputSpectrum + injectionLevel + microphoneLocationEffect.AdaptWithInterpolation(DefaultNoiseInputSpectrum.Definition, InterpolationAlgorithm.InterpolationCurveFittingPi, ExtrapolationMethod.UsePointwisePiCalculatedValuesToEndsOfSpectrum);

                    // Keeps the first 16 WOLA values; the -1 transform negates each value before
                    // rounding.
                    debugInstruments[identifier] = GetParameterValues(electroAcousticModel, channelConfiguration, 16, customWhiteNoise, -1);
                }
                else if (identifier.Name == environmentalDetectionParameterIdentifierProvider.MaximumMachineNoiseGainReductionLevel.Name)
                {
                    double injectionLevel = 27;
                    Spectrum customWhiteNoise = DefaultNoiseInputSpectrum + injectionLevel + microphoneLocationEffect.AdaptWithInterpolation(DefaultNoiseInputSpectrum.Definition, InterpolationAlgorithm.InterpolationCurveFittingPi, ExtrapolationMethod.UsePointwisePiCalculatedValuesToEndsOfSpectrum);

                    debugInstruments[identifier] = GetParameterValues(electroAcousticModel, channelConfiguration, 16, customWhiteNoise, -1);
                }
                else if (identifier.Name == environmentalDetectionParameterIdentifierProvider.MaximumWindNoiseDirectionalGainReductionLevel.Name)
                {
                    // Unlike the other branches, no injection offset is added here; the
                    // directional spectrum is used as given plus the microphone location effect.
                    Spectrum customWhiteNoise = DirectionalWindNoiseNoiseInputSpectrum + microphoneLocationEffect.AdaptWithInterpolation(DirectionalWindNoiseNoiseInputSpectrum.Definition, InterpolationAlgorithm.InterpolationCurveFittingPi, ExtrapolationMethod.UsePointwisePiCalculatedValuesToEndsOfSpectrum);

                    // Keeps only the first 4 WOLA values, as do the other wind-noise branches.
                    debugInstruments[identifier] = GetParameterValues(electroAcousticModel, channelConfiguration, 4, customWhiteNoise, -1);
                }
                else if (identifier.Name == environmentalDetectionParameterIdentifierProvider.MinimumWindNoiseDirectionalGainReductionLevel.Name)
                {
                    double injectionLevel = 5; // MinimumWindNoiseDirectionalGainReductionLevel(5)
                    Spectrum customWhiteNoise = DefaultNoiseInputSpectrum + injectionLevel + microphoneLocationEffect.AdaptWithInterpolation(DefaultNoiseInputSpectrum.Definition, InterpolationAlgorithm.InterpolationCurveFittingPi, ExtrapolationMethod.UsePointwisePiCalculatedValuesToEndsOfSpectrum);

                    debugInstruments[identifier] = GetParameterValues(electroAcousticModel, channelConfiguration, 4, customWhiteNoise, -1);
                }
                else if (identifier.Name == environmentalDetectionParameterIdentifierProvider.MinimumWindNoiseOmniGainReductionLevel.Name)
                {
                    double injectionLevel = 5; // MinimumWindNoiseOmniGainReductionLevel(5)
                    Spectrum customWhiteNoise = DefaultNoiseInputSpectrum + injectionLevel + microphoneLocationEffect.AdaptWithInterpolation(DefaultNoiseInputSpectrum.Definition, InterpolationAlgorithm.InterpolationCurveFittingPi, ExtrapolationMethod.UsePointwisePiCalculatedValuesToEndsOfSpectrum);

                    debugInstruments[identifier] = GetParameterValues(electroAcousticModel, channelConfiguration, 4, customWhiteNoise, -1);
                }
                else if (identifier.Name == environmentalDetectionParameterIdentifierProvider.MaximumWindNoiseOmniGainReductionLevel.Name)
                {
                    double injectionLevel = 37; // MaximumWindNoiseOmniGainReductionLevel(37)
                    Spectrum customWhiteNoise = DefaultNoiseInputSpectrum + injectionLevel + microphoneLocationEffect.AdaptWithInterpolation(DefaultNoiseInputSpectrum.Definition, InterpolationAlgorithm.InterpolationCurveFittingPi, ExtrapolationMethod.UsePointwisePiCalculatedValuesToEndsOfSpectrum);

                    debugInstruments[identifier] = GetParameterValues(electroAcousticModel, channelConfiguration, 4, customWhiteNoise, -1);
                }
                else if (identifier.Name == environmentalDetectionParameterIdentifierProvider.DtmfMinimumWolaMagnitude?.Name)
                {
                    double injectionLevel = 3; // MinimumWolaThresholdCompensation(3)
                    Spectrum customWhiteNoise = DefaultNoiseInputSpectrum + injectionLevel + microphoneLocationEffect.AdaptWithInterpolation(DefaultNoiseInputSpectrum.Definition, InterpolationAlgorithm.InterpolationCurveFittingPi, ExtrapolationMethod.UsePointwisePiCalculatedValuesToEndsOfSpectrum);

                    // Skips WOLA entry 0 and takes entries 1 and 2, and leaves them unrounded,
                    // unlike every other branch.
                    debugInstruments[identifier] = GetParameterValues(electroAcousticModel, channelConfiguration, 2, customWhiteNoise, -1, 1, false);
                }
            }


            return debugInstruments;
        }

        /// <summary>
        /// Runs one input spectrum through the MECO model stage and returns a slice of its 16 WOLA
        /// channel levels. It takes parameterIndexCount values starting at startingWolaIndex and
        /// multiplies each by parameterUnitsTransform. It rounds them to whole numbers unless told
        /// not to. With startingWolaIndex 1 and parameterIndexCount 2, entries 1 and 2 are
        /// returned; asking past entry 15 returns fewer values.
        /// </summary>
        private IReadOnlyList<double> GetParameterValues(IElectroAcousticModel electroAcousticModel, IChannelConfiguration channelConfiguration, int parameterIndexCount, Spectrum inputSpectrum, double parameterUnitsTransform, int startingWolaIndex = 0, bool shouldRoundToIntValue = true)
        {
            IList<double> velocityEnvelope;
            // The compressor time constant offset is suppressed only while this using block runs;
            // disposing the returned object at the closing brace ends the suppression, so all
            // model work must stay inside it.
            using ((electroAcousticModel.GetComponent<IModelStageCollection>().GetStage(ModelStageType.MecoModel) as IMecGainStageOffsetProvider).SuppressApplyingCompressorTimeConstantOffset())
            {
                // The input is mapped onto the model's input spectrum definition before
                // processing.
                Spectrum convertedInputSpectrum = InputStimulusConverter.Common.ConvertInputToElectroAcousticModelCompliantSpectrum(inputSpectrum, electroAcousticModel.GetComponent<IModelSpectrumProvider>(), channelConfiguration);
                // Filled in by the model calculation through the ref argument; it is not read
                // afterwards here.
                var intermediateModelData = new IntermediateModelData();
                Spectrum mecEnvelope = electroAcousticModel.GetComponent<IModelCalculations>().GetModelCalculation(ModelCalculationType.MecoModel).ProcessTowardsEar(convertedInputSpectrum, MecoModelInputSource.Substitute, ref intermediateModelData);

                // Falls back to 0 when the model has no constant set, in which case the levels are
                // not corrected.
                double mecEnvelopeCorrectionFactor = electroAcousticModel.GetComponent<IConstantSet>()?.GetConstant<IMECEnvelopeBroadbandLevelCorrection>(ConstantTargets.Meco).Value ?? 0.0;

                // The correction factor is subtracted from every WOLA level before the slice is
                // taken and scaled.
                velocityEnvelope = MecoChannelLevelsToWolaChannelLevels(mecEnvelope.Levels, mecEnvelopeCorrectionFactor).Skip(startingWolaIndex).Take(parameterIndexCount).Select(v => v * parameterUnitsTransform).AsList();

                if (shouldRoundToIntValue)
                {
                    // Rounds halves away from zero, so -2.5 becomes -3 and 2.5 becomes 3, rather
                    // than using banker's rounding.
                    velocityEnvelope = velocityEnvelope.Select(v => Math.Round(v, MidpointRounding.AwayFromZero)).AsList();
                }
            }

            return velocityEnvelope.AsReadOnlyList();
        }

        /// <summary>
        /// Transform between MECO channel level amoung WOLA channel levels.
        /// </summary>
        /// <param name="mecoBandValues">The MECO channel values. MEC envelope broadband level correction is necessary if it's not applied before</param>
        /// <param name="mecEnvelopeCorrectionFactor">The MEC Envelope Broadband correction factor</param>
        /// <returns>WOLA channel values as IReadOnlyList of double</returns>
        private static IReadOnlyList<double> MecoChannelLevelsToWolaChannelLevels(IReadOnlyList<double> mecoBandValues, double mecEnvelopeCorrectionFactor)
        {
            // Always produces 16 WOLA values and reads MECO bands 0 to 23, so the input must hold
            // at least 24 levels.
            var wolaGroupingValues = new double[16];
            for (int i = 0; i < 16; i++)
            {
                if (i == 0)
                {
                    // Band 0 maps straight to WOLA entry 0.
                    wolaGroupingValues[i] = mecoBandValues[i] - mecEnvelopeCorrectionFactor;
                }
                else if (i >= 9)
                {
                    // Entries 9 to 15 map one-to-one onto bands 17 to 23; for example, entry 9
                    // reads band 17.
                    wolaGroupingValues[i] = mecoBandValues[i + 8] - mecEnvelopeCorrectionFactor;
                }
                else
                {
                    // Entries 1 to 8 each combine two neighbouring bands: entry 1 uses bands 1 and
                    // 2, and entry 8 uses bands 15 and 16.
                    double b1 = mecoBandValues[i * 2];
                    double b2 = mecoBandValues[i * 2 - 1];

                    // The two dB levels are added as powers, not as dB values. Two bands at 60 dB
                    // give 10·log10(2·10^6) ≈ 63.01 dB, not 120 dB.
                    double corrected10Log = 10.0 * Math.Log10(Math.Pow(10.0, (b1 / 10.0)) + Math.Pow(10.0, (b2 / 10.0)));

                    wolaGroupingValues[i] = corrected10Log - mecEnvelopeCorrectionFactor;
                }
            }

            return wolaGroupingValues;
        }

        /// <summary>
        /// The white noise test signal used during Environmental Detection Calibration bench.
        /// Taken from SOUND0003 C30233_Cal Specification file.
        /// </summary>
        private Spectrum DefaultNoiseInputSpectrum
        {
            // The spectrum is built by the factory passed to ThreadSafe.LazyInit, which receives
            // the backing field by reference, so later reads return the stored instance.
            get
            {
                return ThreadSafe.LazyInit(ref _defaultNoiseInputSpectrum, () => new Spectrum(new double[] { 50, 49, 48.4, 48, 47.7, 47.4, 47.2, 47, 46.8, 46.7, 46.5, 46.4, 46.3, 46.2, 46.1, 46, 45.9, 45.8, 45.7, 45.7, 45.6, 45.5, 45.5, 45.4, 45.3, 45.3, 45.2, 45.2, 45.1, 45.1, 45, 45, 44.9, 44.9, 44.9, 44.8, 44.8, 44.7, 44.7, 44.7, 44.6, 44.6, 44.6, 44.5, 44.5, 44.5, 44.4, 44.4, 44.4, 44.3, 44.3, 44.3, 44.3, 44.2, 44.2, 44.2, 44.1, 44.1, 44.1, 44.1, 44, 44, 44, 44, 44, 43.9, 43.9, 43.9, 43.9, 43.8, 43.8, 43.8, 43.8, 43.8, 43.7, 43.7, 43.7, 43.7, 43.7, 43.7, 43.6, 43.6, 43.6, 43.6, 43.6, 43.6, 43.5, 43.5, 43.5, 43.5, 43.5, 43.5, 43.4, 43.4, 43.4, 43.4, 43.4, 43.4, 43.3, 43.3 }, SpectrumDefinition.Broadband100));
            }
        }

        /// <summary>
        /// The directional menu level white noise test signal used during Environmental Detection Calibration bench.
        /// Taken from SOUND0003 C30233_Cal Specification file.
        /// </summary>
        private Spectrum DirectionalWindNoiseNoiseInputSpectrum
        {
            // Built the same way as DefaultNoiseInputSpectrum, on the same Broadband100
            // definition, and stored in its own backing field.
            get
            {
                return ThreadSafe.LazyInit(ref _directionalWindNoiseNoiseInputSpectrum, () => new Spectrum(new double[] { 87.7, 86.7, 87.7, 88.9, 89.7, 89.4, 89.2, 89, 88.8, 88.7, 88.5, 88.4, 88.3, 88.2, 88.1, 88, 87.9, 87.8, 87.7, 87.7, 87.6, 87.5, 87.5, 87.4, 87.3, 87.3, 87.2, 87.2, 87.1, 87.1, 87, 87, 86.9, 86.9, 86.9, 86.8, 86.8, 86.7, 86.7, 86.7, 86.6, 86.6, 86.6, 86.5, 86.5, 86.5, 86.4, 86.4, 86.4, 86.3, 86.3, 86.3, 86.3, 86.2, 86.2, 86.2, 86.1, 86.1, 86.1, 86.1, 86, 86, 86, 86, 86, 85.9, 85.9, 85.9, 85.9, 85.8, 85.8, 85.8, 85.8, 85.8, 85.7, 85.7, 85.7, 85.7, 85.7, 85.7, 85.6, 85.6, 85.6, 85.6, 85.6, 85.6, 85.5, 85.5, 85.5, 85.5, 85.5, 85.5, 85.4, 85.4, 85.4, 85.4, 85.4, 85.4, 85.3, 85.3 }, SpectrumDefinition.Broadband100));
            }
        }
    }
}
