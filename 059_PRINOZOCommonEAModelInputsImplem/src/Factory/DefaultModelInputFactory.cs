/*
 * Builds the full set of model inputs for one hearing aid configuration. Measured data comes from
 * providers taken out of the repository container, and each provider must be present or the call
 * throws. The two public static helpers read receiver and circuit data on their own, so callers
 * can rebuild just those inputs. The firmware configuration version only decides which volume
 * table gives the starting position, while the preset indices seed the Meco and equalizer inputs.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Constants.Implementation;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.EAModel.Inputs.Implementation;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.TeldeLia.EAModel.Inputs.Factory
{
    /// <summary>
    /// Builds the model inputs from the measurements of the configuration's microphone, circuit and
    /// receiver in the product data. The settings the fitting owns (compression, volume, equalizer,
    /// plumbing) start at neutral values until the features replace them.
    /// </summary>
    public class DefaultModelInputFactory : IModelInputFactory
    {
        private readonly RepositoryContainer _dataAccess;

        public DefaultModelInputFactory(RepositoryContainer dataAccess)
        {
            _dataAccess = dataAccess.ThrowIfNull(nameof(dataAccess));
        }

        public IModelInputCollection CreateModelInputs(int hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion, IEnumerable<int> presetIndices)
        {
            // The channel count comes from the 24-band definition, while plumbing and calibration
            // use the 100-band definition below.
            var channelCount = SpectrumDefinition.Broadband24.Count;
            var inputDefinition = SpectrumDefinition.Broadband100;
            // A missing microphone provider throws here, before the circuit or receiver providers
            // are looked up.
            var microphoneSensitivity = _dataAccess.GetRepositoryOrThrowIfMissing<IMicrophoneMeasurementProvider>().GetMicrophoneSensitivity(hearingAidConfigurationId);
            // The same preset list feeds both the Meco and the equalizer inputs, each sized by
            // channelCount.
            var presets = presetIndices.AsReadOnlyList();
            // The volume control starts where its table gives 0 dB.
            IVolumeControlGain volumeTable = firmwareConfigurationVersion.IsNewCompressorSupported ? new VolumeControlGainNP5BLEWireless() : new VolumeControlGain();

            // The volume control passes the linear taper twice: cast to int as its table set, and
            // to ask the chosen table for its starting index.
            return new ModelInputCollection(new object[]
            {
                new ModelInputMicrophoneData(microphoneSensitivity),
                GetModelInputCircuitData(hearingAidConfigurationId, _dataAccess.GetRepositoryOrThrowIfMissing<ICircuitMeasurementProvider>()),
                GetModelInputReceiverData(_dataAccess, hearingAidConfigurationId),
                new ModelInputAcousticPlumbingData(inputDefinition),
                new ModelInputCalibrationExtension(inputDefinition),
                new ModelInputLimitToSystemSaturation(),
                ModelInputMeco.FromPresetIndices(channelCount, presets),
                ModelInputEqualizer.FromPresetIndices(channelCount, presets),
                new ModelInputVolumeControl((int)VolumeControlGainTaperType.Linear, volumeTable.ZeroPositionFor(VolumeControlGainTaperType.Linear)),
            });
        }

        /// <summary>
        /// This overload takes the receiver provider from the container and throws if it is
        /// missing.
        /// </summary>
        public static IModelInputReceiverData GetModelInputReceiverData(RepositoryContainer dataAccess, int hearingAidConfigurationId)
        {
            return GetModelInputReceiverData(dataAccess.GetRepositoryOrThrowIfMissing<IReceiverMeasurementProvider>(), hearingAidConfigurationId);
        }

        /// <summary>
        /// A product whose output limit can be boosted has a saturation for that case too.
        /// </summary>
        public static IModelInputReceiverData GetModelInputReceiverData(IReceiverMeasurementProvider receiverMeasurementProvider, int hearingAidConfigurationId)
        {
            var sensitivity = receiverMeasurementProvider.GetReceiverSensitivity(hearingAidConfigurationId);
            var hearClear2 = receiverMeasurementProvider.GetHearClear2(hearingAidConfigurationId);
            var saturation = receiverMeasurementProvider.GetSystemSaturation(hearingAidConfigurationId);
            var saturationOclPlus = receiverMeasurementProvider.GetSystemSaturationOclPlus(hearingAidConfigurationId);
            // A null OCL plus saturation selects the plain receiver data. Any other value selects
            // the OclPlus variant, which keeps all four spectra.
            return saturationOclPlus == null
                ? new ModelInputReceiverData(sensitivity, hearClear2, saturation)
                : new ModelInputOclPlusReceiverData(sensitivity, hearClear2, saturation, saturationOclPlus);
        }

        /// <summary>
        /// The gains are those of the front microphone input; a configuration without them has none.
        /// </summary>
        public static IModelInputCircuitData GetModelInputCircuitData(int hearingAidConfigurationId, ICircuitMeasurementProvider circuitMeasurementProvider)
        {
            // The result of TryGetValue is ignored. When the front microphone entry is missing,
            // the out variable keeps its type's default, and that default is passed on. Entries
            // for the other inputs are never used.
            circuitMeasurementProvider.GetPreAmpGain(hearingAidConfigurationId).TryGetValue(CircuitAudioInputType.FrontMicrophone, out var preAmplifierGain);
            circuitMeasurementProvider.GetDecimationFilterGain(hearingAidConfigurationId).TryGetValue(CircuitAudioInputType.FrontMicrophone, out var decimationFilter);
            return new ModelInputCircuitData(
                circuitMeasurementProvider.GetCircuitInputResponse(hearingAidConfigurationId),
                circuitMeasurementProvider.GetCircuitOutputResponse(hearingAidConfigurationId),
                preAmplifierGain,
                decimationFilter);
        }
    }
}
