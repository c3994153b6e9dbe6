/*
 * Estimates, for one MECO preset, the most 2cc gain the aid can give at soft, moderate and loud
 * input levels before reaching the OCL threshold. The work is done on a cached clone of the
 * virtual hearing aid, so setting adjustments to their maximum never changes the real instrument.
 * Each calculation first loads the current patient data, preferences and instrument values into
 * the clone. It then derives a loud-level gain from the MECO kneepoints and OCL thresholds, caps
 * it by MaximumChannelGain, and steps down to the moderate and soft levels with a slope limit.
 * Finally it adds a hardware correction taken from the clone's full-on gain response. A matrix
 * change drops the cached clone, so the next call rebuilds it with the new configuration.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Calculates Maximum Channel Gain for each MPO
    /// </summary>
    public class Maximum2ccGainWithoutEnteringOclCalculator : IMaximum2ccGainWithoutEnteringOclCalculator, IMatrixChangeListener
    {
        /// <summary>
        /// Not readonly because AfterMatrixChanged replaces it; the next lazily built clone picks
        /// up the new value.
        /// </summary>
        private IHearingAidConfiguration _hearingAidConfiguration;

        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        private readonly ILogicalParameterInterfaceVersion _logicalParameterInterfaceVersion;

        /// <summary>
        /// Limits how much gain can rise from one kneepoint to the next lower one, at 2/3 dB per dB
        /// of kneepoint difference.
        /// </summary>
        private const double MaximumSlope = 2.0 / 3.0;

        private readonly IVirtualHearingAidFactory _virtualHearingAidFactory;

        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Built on first use by GetClonedVirtualHearingAid and reused after that; setting it to
        /// null forces a rebuild.
        /// </summary>
        private IVirtualHearingAid _clonedVha;

        /// <summary>
        /// Dependency-injected fields are filled in outside the constructor, so they must be set
        /// before CalculateMaximum2CCGainWithoutEnteringOcl runs.
        /// </summary>
        [NeedsDependency]
        private readonly VirtualHearingAidCreationData _virtualHearingAidCreationData;

        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;

        [NeedsDependency]
        private readonly IConstantSet _constantSet;

        [NeedsDependency]
        private readonly IPatientData _patientData;

        [NeedsDependency]
        private readonly ITargetPreferences _targetPreferences;

        [NeedsDependency]
        private readonly IModelInputVolumeControl _inputVolume;

        /// <summary>
        /// Creates an instance of the <see cref="Maximum2ccGainWithoutEnteringOclCalculator"/> class.
        /// </summary>
        /// <param name="maximumChannelGain"><see cref="IReadOnlyList{T}"/> of maximum gains from corresponding channel.</param>
        /// <param name="logger">Logger instance for tracing.</param>
        public Maximum2ccGainWithoutEnteringOclCalculator(IReadOnlyList<double> maximumChannelGain, 
            IHearingAidConfiguration hearingAidConfiguration, 
            FirmwareConfigurationVersion firmwareConfigurationVersion, 
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion, 
            Logger logger, IVirtualHearingAidFactory virtualHearingAidFactory = null)
        {
            // The gains are indexed per OCL level and per channel, so the list needs at least as
            // many entries as the MECO spectrum has levels.
            MaximumChannelGain = maximumChannelGain.ThrowIfNull(nameof(maximumChannelGain));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            _firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
            _logicalParameterInterfaceVersion = logicalParameterInterfaceVersion;
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
            _virtualHearingAidFactory = virtualHearingAidFactory;
        }

        /// <summary>
        /// Returns spectra keyed 50, 65 and 80, for soft, moderate and loud input, all on the MECO
        /// spectrum definition of the approximated OCL gain.
        /// </summary>
        public IReadOnlyDictionary<int, Spectrum> CalculateMaximum2CCGainWithoutEnteringOcl(int presetIndex, EnvironmentName environmentOverride = null)
        {
            IVirtualHearingAid localClonedVha = GetClonedVirtualHearingAid();

            var clonedElectroAcousticModel = localClonedVha.ElectroAcousticModel;
            var mecoFeature = localClonedVha.GetComponent<IMecoFeature>();
            // The preset is cast to IModelInputMecoPreset for its kneepoint and OCL threshold
            // lists; a preset of another type would make the later accesses fail.
            var mecoFeaturePreset = mecoFeature.FeaturePresets[presetIndex] as IModelInputMecoPreset;

            // mecoTk1 takes ThresholdKneepoint3 and mecoTk3 takes ThresholdKneepoint1, and the
            // slope formulas below use them in that order.
            var mecoTk1 = mecoFeaturePreset.ThresholdKneepoint3.AsReadOnlyList();
            var mecoTk2 = mecoFeaturePreset.ThresholdKneepoint2.AsReadOnlyList();
            var mecoTk3 = mecoFeaturePreset.ThresholdKneepoint1;
            var mecoOclThreshold = mecoFeaturePreset.OCLThreshold.AsReadOnlyList();

            // end of MECO dependant variables
            // start of hardware related variables

            var modelInputMeco = mecoFeature as IModelInputMeco;
            var spectrumProvider = clonedElectroAcousticModel.GetComponent<IModelSpectrumProvider>();
            
            // Step 1 - calculate the approximated OCL at 2cc without approximated FOG gain
            var appoximated2cOclGain = GetAppoximatedOclGain(mecoTk1, mecoOclThreshold, modelInputMeco.FullOnGainShaping, spectrumProvider.GetMECOSpectrumDefinition(), presetIndex);

            _categorizedLogger.Debug($"Approximated OCL gain");

            _categorizedLogger.Debug(appoximated2cOclGain.ToString("F3"));

            // Step 2 - calculate OCL curve at 2cc by placing the MCG value to each corresponding channel
            // Step 3 - override OCL position of "3" values by approved OCL curve gains (taking the minimum value)
            var oclCurve = appoximated2cOclGain.Levels.Select((l, i) => Math.Min(l, MaximumChannelGain[i])).ToArray();

            // Gain_TK2 = min(OC, Gain_TK3 +2/3*(TK3-TK2))
            var maxGainModerateDiff = mecoTk1.Select((tk3, i) => MaximumSlope * (tk3 - mecoTk2[i])).ToArray();
            // With a loud gain of 20, kneepoints 65 and 50 give 2/3 × 15 = 10, so the moderate
            // gain is min(MCG, 30); an MCG of 25 would cap it at 25.
            var moderateCorrected = oclCurve.Select((lg, i) => Math.Min(MaximumChannelGain[i], lg + maxGainModerateDiff[i])).ToArray();

            // Gain_TK1 = min(OC, Gain_TK2+2/3*(TK2-TK1))
            var maxGainDiff = mecoTk2.Select((tk2, i) => MaximumSlope * (tk2 - mecoTk3[i])).ToArray();
            // Soft gain builds on the already capped moderate gain, so a cap at the moderate step
            // carries down to the soft step.
            var softCorrected = moderateCorrected.Select((mg, i) => Math.Min(MaximumChannelGain[i], mg + maxGainDiff[i])).ToArray();

            // This changes preset and volume-control positions on the clone, so it must run after
            // the OCL approximation, which reads the clone's volume-control state through injected
            // inputs.
            var fullOnGainWithoutWaxGuard = GetFullOnGainResponseWithoutWaxGuardApplied(presetIndex, localClonedVha, environmentOverride);

            _categorizedLogger.Debug("FOG 50 without wax guard");

            _categorizedLogger.Debug(fullOnGainWithoutWaxGuard.ToString("F3"));

            // The first channel's maximum gain is subtracted, leaving only the hardware part of
            // the full-on response to add back below.
            var fog50WithoutApproximatedFOG = fullOnGainWithoutWaxGuard - MaximumChannelGain[0];

            // removing first level as it doesn't have equivalent gain value and pad to make the same number of levels
            var hardwareGainValues = fog50WithoutApproximatedFOG.Levels.Skip(1).AsArray(fog50WithoutApproximatedFOG.Levels.Count - 1);
            // Levels [a, b, c, d] become [b, c, d] after the skip; repeating b gives [b, b, c, d],
            // the original count, before interpolating onto the MECO grid.
            var paddedHardwareGainValues = new List<double> { hardwareGainValues.First() };
            paddedHardwareGainValues.AddRange(hardwareGainValues);
            var correctedHardwareValues = new Spectrum(paddedHardwareGainValues, fog50WithoutApproximatedFOG.Definition).AdaptWithInterpolation(appoximated2cOclGain.Definition).Levels;


            _categorizedLogger.Debug($"Maximum gains");
            // The same hardware correction is added to all three level curves, so their gaps set
            // by the slope limits stay the same.
            softCorrected =
                softCorrected.Select((gs, i) => gs + correctedHardwareValues[i]).ToArray();

            moderateCorrected =
                moderateCorrected.Select((gs, i) => gs + correctedHardwareValues[i]).ToArray();

            oclCurve =
                oclCurve.Select((gl, i) => gl + correctedHardwareValues[i]).ToArray();

            _categorizedLogger.Debug("Soft" + string.Join(",", softCorrected));
            _categorizedLogger.Debug("Moderate" + string.Join(",", moderateCorrected));
            _categorizedLogger.Debug("Loud" + string.Join(",", oclCurve));

            return new Dictionary<int, Spectrum>
            {
                { 50, new Spectrum(softCorrected, appoximated2cOclGain.Definition) },
                { 65, new Spectrum(moderateCorrected, appoximated2cOclGain.Definition) },
                { 80, new Spectrum(oclCurve, appoximated2cOclGain.Definition) },
            };
        }

        /// <summary>
        /// Publicly settable, so it can be swapped between calculations; every step of the
        /// calculation reads it by index.
        /// </summary>
        public IReadOnlyList<double> MaximumChannelGain { get; set; }

        private IVirtualHearingAid GetClonedVirtualHearingAid()
        {
            // The clone is created once with MECO constraints removed, and is cached until
            // AfterMatrixChanged clears it.
            var localClonedVha = ThreadSafe.LazyInit(ref _clonedVha, () => MecoVirtualHearingAidFactory.CreateClonedVhaWithNoMecoConstraints(_virtualHearingAidCreationData,
                                                                                                                                   _targetPreferences,
                                                                                                                                   _patientData,
                                                                                                                                   _hearingAidConfiguration,
                                                                                                                                   _firmwareConfigurationVersion,
                                                                                                                                   _logicalParameterInterfaceVersion,
                                                                                                                                   _serializationOrchestrator,
                                                                                                                                   GetType().Name,
                                                                                                                                   _virtualHearingAidFactory));
            // Patient data and preferences are copied on every call, so the clone follows changes
            // to the injected sources even after it is cached.
            localClonedVha.SetPatientData(GetPatientDataClone());
            localClonedVha.SetTargetPreferences(GetTargetPreferencesClone());
            // Current instrument values are serialized from the source and deserialized into the
            // clone, so each calculation starts from the live fitting, not from earlier
            // max-position settings.
            var sourceInstrumentValues = _serializationOrchestrator.Serialize(false);
            localClonedVha.SerializationOrchestrator.Deserialize(sourceInstrumentValues.ToModeledValues(localClonedVha.ElectroAcousticModel));
            return localClonedVha;
        }

        private PatientData GetPatientDataClone()
        {
            return new PatientData(_patientData.Birthdate, _patientData.Gender);
        }

        private TargetPreferences GetTargetPreferencesClone()
        {
            return new TargetPreferences(_targetPreferences.BinauralCorrection, _targetPreferences.AirBoneGapCorrectionPercentage);
        }


        /// <summary>
        /// Returns approximated OCL gain not taking approximated FOG into account
        /// </summary>
        private Spectrum GetAppoximatedOclGain(IReadOnlyList<double> tk3s, IReadOnlyList<double> oclThresholds, IReadOnlyList<double> fogShapingValues, SpectrumDefinition mecoSpectrumDefinition, int presetIndex)
        {
            // Step 1. 
            var tk3AsExpectedMeco = tk3s.Select(tk3 => Math.Pow(10, (tk3 - 6) / 10)).Sum();
            // Each kneepoint, less 6 dB, is turned into linear power and summed, and 3 dB is added
            // back; two channels at 56 dB give 10^5 + 10^5, so 10·log10(2·10^5) + 3 ≈ 56.01.
            var mecoTotalLeveldB = (float)(3 + 10 * Math.Log10(tk3AsExpectedMeco));

            var channelWeightingdB = _constantSet.GetConstant<IWidebandOCLChannelWeight24>(ConstantTargets.Hybrid_dB).Values;
            // Adds the wideband channel weight to each channel's OCL threshold; the constant needs
            // at least as many values as there are thresholds.
            var oclChannelWeight = oclThresholds.Select((ocl, i) => ocl + channelWeightingdB[i]).ToArray();
            
            // Step 2. 
            var correctionFactor = _constantSet.GetConstant<IMECEnvelopeBroadbandLevelCorrection>(ConstantTargets.Spl_dB).Value;

            var vcConstant = _constantSet.GetConstant<IVolumeControlGain>(ConstantTargets.Hybrid_dB);

            // The volume-control gain is looked up by the current table set and index, so the OCL
            // approximation depends on the live volume setting.
            var vcGain = vcConstant[(VolumeControlGainTaperType)_inputVolume.VolumeControlTableSet, _inputVolume.VolumeControlIndex];
            
            // Per channel: weighted OCL, minus total MECO level, FOG shaping, volume gain and
            // broadband correction, all in dB.
            return new Spectrum(oclChannelWeight.Select((eOcl, i) => eOcl - mecoTotalLeveldB - fogShapingValues[i] - vcGain - correctionFactor), mecoSpectrumDefinition);
        }

        /// <summary>
        /// Gets the FOG 50 level without wax guard applied
        /// </summary>
        /// <returns>FOG 50 level of <see cref="Spectrum"/> type with wax guard turned off.</returns>
        private static Spectrum GetFullOnGainResponseWithoutWaxGuardApplied(int presetIndex, IVirtualHearingAid clonedVha, EnvironmentName environmentOverride = null)
        {
            var preset = clonedVha.GetComponent<IMecoFeature>().FeaturePresets[presetIndex];

            var loudAdjustments = preset.GainLoud;
            var moderateAdjustments = preset.GainModerate;
            var softAdjustments = preset.GainSoft;

            foreach (var maxOutputAdjustment in preset.MaxOutput)
            {
                // Every adjustment is moved to its highest enabled position, so the response below
                // is the full-on gain of the clone.
                maxOutputAdjustment.Position = maxOutputAdjustment.PositionMap.FindMaxEnabledPosition();
            }

            var volumeControlFeature = clonedVha.GetComponent<IVolumeControlFeature>();
            volumeControlFeature.Gain.Position = volumeControlFeature.Gain.PositionMap.FindMaxEnabledPosition();

            // straight set the max output on all meco gain
            foreach (var loudAdjustment in loudAdjustments)
            {
                loudAdjustment.Position = loudAdjustment.PositionMap.FindMaxEnabledPosition();
            }

            foreach (var moderateAdjustment in moderateAdjustments)
            {
                moderateAdjustment.Position = moderateAdjustment.PositionMap.FindMaxEnabledPosition();
            }

            foreach (var softAdjustment in softAdjustments)
            {
                softAdjustment.Position = softAdjustment.PositionMap.FindMaxEnabledPosition();
            }
            
            var eam = clonedVha.ElectroAcousticModel;
            var spectrumDefinition = eam.GetComponent<IModelSpectrumProvider>().GetInputSpectrumDefinition();
            // A flat 50 dB input at each frequency of the input spectrum definition is used as the
            // probe signal.
            var targetResult = new Spectrum(Enumerable.Repeat(50d, spectrumDefinition.Count).AsArray(), spectrumDefinition);

            var targetCalculation = eam.GetComponent<IModelCalculations>().GetModelCalculation(ModelCalculationType.Hybrid2);
            var mecoModelInputSource = presetIndex.ToMecoModelInputSource();
            // Tones are processed one by one toward the ear through the Hybrid2 calculation, for
            // the input source that matches this preset.
            var presetResult = new Spectrum(targetCalculation.ProcessTonesIndependentlyTowardsEar(targetResult.Tones, mecoModelInputSource), targetResult.Definition);
            Spectrum hearclear2Response = eam.GetComponent<IModelInputReceiverData>().GetHearClear2Response(presetResult.Definition);
            // Subtracting the receiver's HearClear2 response and the 50 dB input leaves gain
            // rather than output level.
            return presetResult - hearclear2Response - 50;
        }

        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            _hearingAidConfiguration = newHearingAidConfiguration;
            // Dropping the clone forces the next calculation to rebuild it with the new
            // configuration.
            _clonedVha = null;
        }
    }
}
