/*
 * Builds the equalizer for one preset of the connected hearing aid. It reads the aid's
 * configuration key, resolves the channel layout and maximum digital gain, and refreshes three RAM
 * gain tables from the device. It then hands all of this to PresetEqualizer.CreateAsync, together
 * with the matching NVM parameters for the requested preset. The constructor takes the firmware
 * version, the factory and the parameter names. The fields marked NeedsDependency are never
 * assigned here, so they must be populated before GetPresetEqualizerAsync runs.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.CalteVo.FirmwareServices.Equalizer
{
    public class EqualizerAccess : IEqualizerAccess
    {
        /// <summary>
        /// The device is only checked for whether it contains this parameter; its value is never
        /// read here.
        /// </summary>
        private const string DynamicVolumeControlParameter = "VC_ChnlMaxAppliedVolumeLevel";

        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        private readonly IHearingAidConfigurationFactory _hearingAidConfigurationFactory;
        /// <summary>
        /// RAM gain tables are identified once for all presets, because the device holds a single
        /// live copy.
        /// </summary>
        private readonly ParameterIdentifier _ramGtk1Identifier;
        private readonly ParameterIdentifier _ramGtk2Identifier;
        private readonly ParameterIdentifier _ramGtk3Identifier;
        /// <summary>
        /// NVM tables are stored only as names; GetPresetEqualizerAsync pairs each name with the
        /// requested preset index to reach that preset's stored copy.
        /// </summary>
        private readonly string _nvmGtk1ParameterName;
        private readonly string _nvmGtk2ParameterName;
        private readonly string _nvmGtk3ParameterName;

        [NeedsDependency]
        private readonly IHearingAidConfigurationAccess _hearingAidConfigurationAccess;

        [NeedsDependency]
        private readonly IInstrumentConfigurationProvider _instrumentConfigurationProvider;

        [NeedsDependency]
        private readonly IMatrixDefiningParameterValuesProvider _matrixDefiningParameterValuesProvider;

        [NeedsDependency]
        private readonly IChannelConfigurationDataProvider _channelConfigurationDataProvider;

        [NeedsDependency]
        private readonly IDigitalParameterAccess _digitalParameterAccess;

        [NeedsDependency]
        private readonly IApplicationCache _applicationCache;


        /// <summary>
        /// Only the firmware version and the factory are null-checked; the identifiers and names
        /// are stored exactly as passed.
        /// </summary>
        public EqualizerAccess(FirmwareConfigurationVersion firmwareConfigurationVersion,
                               IHearingAidConfigurationFactory hearingAidConfigurationFactory,
                               ParameterIdentifier ramGtk1Identifier, ParameterIdentifier ramGtk2Identifier,
                               ParameterIdentifier ramGtk3Identifier,
                               string nvmGtk1ParameterName, string nvmGtk2ParameterName,
                               string nvmGtk3ParameterName)
        {
            _firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
            _hearingAidConfigurationFactory = hearingAidConfigurationFactory.ThrowIfNull(nameof(hearingAidConfigurationFactory));
            _ramGtk1Identifier = ramGtk1Identifier;
            _ramGtk2Identifier = ramGtk2Identifier;
            _ramGtk3Identifier = ramGtk3Identifier;
            _nvmGtk1ParameterName = nvmGtk1ParameterName;
            _nvmGtk2ParameterName = nvmGtk2ParameterName;
            _nvmGtk3ParameterName = nvmGtk3ParameterName;
        }

        /// <summary>
        /// Every call reads the configuration key from the device again and refreshes the RAM
        /// tables, so nothing is reused between calls or presets.
        /// </summary>
        public async Task<IPresetEqualizer> GetPresetEqualizerAsync(int presetIndex)
        {
            var hearingAidConfiguration = await this.CreateAidConfigurationAsync().ConfigureAwait(false);
            var channelConfiguration = _channelConfigurationDataProvider.GetChannelConfiguration(hearingAidConfiguration.HearingAidConfigurationId);

            var maximumGainParametersValues = _matrixDefiningParameterValuesProvider.GetMaximumMecoGainParameterValues(
                                hearingAidConfiguration, _firmwareConfigurationVersion);
            // Only the first entry of the returned maximum gain values is used as the equalizer's
            // digital gain ceiling.
            int maximumDigitalGain = System.Convert.ToInt32(maximumGainParametersValues[0]);

            // The result is indexed by the same three identifiers below, and each value is cast to
            // List<double>; any other value type throws InvalidCastException.
            var currentRamValues = await _digitalParameterAccess.RefreshCachedValuesAsync(new[] { _ramGtk1Identifier, _ramGtk2Identifier, _ramGtk3Identifier }, true, true).ConfigureAwait(false);

            // When this parameter exists, the equalizer is created with dynamic volume control
            // enabled.
            bool hasDynamicVolumeControl = _digitalParameterAccess.Contains((ParameterIdentifier)DynamicVolumeControlParameter);

            // For example, presetIndex 2 yields NVM identifiers built from each NVM name with
            // index 2, while the RAM identifiers stay the same for every preset.
            return await PresetEqualizer.CreateAsync(maximumDigitalGain,
                                                     channelConfiguration.MecoProductChannels,
                                                     _digitalParameterAccess,
                                                     (List<double>)currentRamValues[_ramGtk1Identifier],
                                                     (List<double>)currentRamValues[_ramGtk2Identifier],
                                                     (List<double>)currentRamValues[_ramGtk3Identifier],
                                                     _ramGtk1Identifier, _ramGtk2Identifier, _ramGtk3Identifier,
                                                     new ParameterIdentifier(_nvmGtk1ParameterName, presetIndex),
                                                     new ParameterIdentifier(_nvmGtk2ParameterName, presetIndex),
                                                     new ParameterIdentifier(_nvmGtk3ParameterName, presetIndex),
                                                     hasDynamicVolumeControl).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the key from the device and builds a configuration object from it, using the
        /// instrument provider and application cache.
        /// </summary>
        private async Task<IHearingAidConfiguration> CreateAidConfigurationAsync()
        {
            var hearingAidConfigurationKey = await _hearingAidConfigurationAccess.ReadHearingAidConfigurationKeyAsync().ConfigureAwait(false);
            return _hearingAidConfigurationFactory.CreateHearingAidConfiguration(hearingAidConfigurationKey, _instrumentConfigurationProvider, _applicationCache);
        }
    }
}
