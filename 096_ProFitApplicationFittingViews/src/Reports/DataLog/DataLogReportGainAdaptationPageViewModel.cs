/*
 * Builds the gain adaptation page of the data log report as a list of grid groups, one for each
 * fitting preset that is not an auto streaming preset. BuildReport loads the data log through the
 * base class, and CreateGainAdaptationLevels then walks the presets. For each preset it adds a
 * header row holding the environment name and the channel frequencies. It then adds up to five
 * sound class rows of per-channel gain reductions taken from that preset's data log memory, zeroed
 * where the sound class has no usage percentage. Music presets get no value rows and carry an
 * explanatory alternative text instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Fitting.Services.DataLog;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.DataLogging;
using ProFit.Application.FittingViews.Reports.FittingReport.Data;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DataLog;

[Export]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class DataLogReportGainAdaptationPageViewModel : DataLogReportViewModelBase, IDataLogReportGainAdaptationViewModel
{
    /// <summary>
    /// Backing field for GainAdaptationLevels; it stays null until a build finds a data log.
    /// </summary>
    private ObservableCollection<GainAdaptationValuesGroupViewModel> _gainAdaptationLevels;

    [ImportingConstructor]
    public DataLogReportGainAdaptationPageViewModel(IFittingViewModelContext context, FittingSide side) : base(context, side.ToSide())
    {
    }

    protected override void BuildReport()
    {
        // Without a data log nothing is built, and any earlier GainAdaptationLevels is left as it
        // was.
        if (!TryGetDataLog(_fittingInstrument, out _dataLog))
        {
            return;
        }

        // A fresh collection on every build, so a rebuild replaces the old groups instead of
        // appending to them; it is assigned through the property so the change goes through
        // SetProperty.
        GainAdaptationLevels = new ObservableCollection<GainAdaptationValuesGroupViewModel>();

        CreateGainAdaptationLevels();
    }

    public ObservableCollection<GainAdaptationValuesGroupViewModel> GainAdaptationLevels
    {
        get => _gainAdaptationLevels;
        set => SetProperty(ref _gainAdaptationLevels, value);
    }

    private void CreateGainAdaptationLevels()
    {
        // Except yields the distinct fitting presets that are not in the auto streaming set; for
        // example, fitting {1,2,3,4} with streaming {4} reports presets 1, 2 and 3.
        var presetConfiguration = _fittingInstrument.VirtualHearingAid.PresetConfiguration;
        IEnumerable<int> gainAdaptationReportingPresets =
            presetConfiguration.FittingPresets.Except(presetConfiguration.AutoStreamingPresets);

        foreach (var presetNumber in gainAdaptationReportingPresets)
        {
            var gainAdaptationsInPreset = new GainAdaptationValuesGroupViewModel();

            // May be null, in which case CreateAndAddGainAdaptationPerChannel returns no rows and
            // the group holds only its header.
            var dataLogMemory = GetDataLogMemory(_fittingInstrument, presetNumber);

            // The header row is always first in a group, so the value rows that follow line up
            // under it column by column.
            gainAdaptationsInPreset.Values.Add(GetHeaderRow(GetEnvironmentName(presetNumber),
                _fittingInstrument.VirtualHearingAid.ChannelConfiguration));

            var environmentFeaturePreset =
                _fittingInstrument.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[presetNumber];
            foreach (var gainAdaptationGridVector in CreateAndAddGainAdaptationPerChannel(dataLogMemory, presetNumber))
            {
                gainAdaptationsInPreset.Values.Add(gainAdaptationGridVector);
            }

            // Music presets still get a header row but no value rows, so the alternative text
            // explains the empty grid; the translated message is filled with the streaming tab
            // header as its argument.
            if (environmentFeaturePreset.Environment.Position == EnvironmentName.Music)
            {
                gainAdaptationsInPreset.AlternativeText = string.Format(CultureInfo.InvariantCulture,
                    UITranslator.GetString(ProFitStringKeys.Gain_Adaptations_Not_Enabled),
                    UITranslator.GetString(ProFitStringKeys.FittingSideWorkspaceView_StreamingViewTabHeader));
            }

            GainAdaptationLevels.Add(gainAdaptationsInPreset);
        }
    }

    private GridVector GetHeaderRow(string environmentName, IChannelConfiguration channelConfiguration)
    {
        var environmentGridVector = new GridVector();
        environmentGridVector.Values.Add(new GridVectorItem { Value = environmentName, IsHeader = true });

        // One header cell per product channel follows the environment name cell, and the value
        // rows rely on this column order.
        foreach (var channel in channelConfiguration.MecoProductChannels)
        {
            environmentGridVector.Values.Add(new GridVectorItem { Value = GetFrequencyString(channel.ModelCenterFrequency), IsHeader = true });
        }

        return environmentGridVector;
    }

    private string GetFrequencyString(int modelCenterFrequency)
    {
        // Converts Hz to kHz in the current culture and drops leading zeros: 500 gives 0.5, then
        // .5, then .5k, while 2000 gives 2k.
        var stringFrequency = (modelCenterFrequency / 1000.0).ToString(CultureInfo.CurrentCulture);
        stringFrequency = stringFrequency.TrimStart('0');
        return string.Format(CultureInfo.InvariantCulture, "{0}k", stringFrequency);
    }

    private List<GridVector> CreateAndAddGainAdaptationPerChannel(IDataLogServicePreset? dataLogMemory, int currentPreset)
    {
        var instrument = GetInstrument(_side);
        var gainAdaptationGridVectors = new List<GridVector>();
        // Refreshed from the instrument on each call, before the supported environment types and
        // the percentages are computed.
        _featureEnvironmentMappings = DataLoggingViewModel.CreateFeatureEnvironmentMappings(_fittingInstrument);
        var supportedEnvironments = GetSupportedEnvironmentTypes(_fittingInstrument);
        var environmentPercentages = CreateEnvironmentPercentages(instrument, currentPreset, supportedEnvironments);

        var isStreamingPreset =
            instrument.VirtualHearingAid.PresetConfiguration.AutoStreamingPresets.Contains(currentPreset);
        var isMusicPreset =
            instrument.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[currentPreset].Environment
                .Position == EnvironmentName.Music;
        // A music preset, a streaming preset or missing data log memory each yield an empty list,
        // so the caller adds no value rows.
        if (isMusicPreset || isStreamingPreset || dataLogMemory == null)
        {
            return gainAdaptationGridVectors;
        }

        // Each row is a header cell with the translated sound class name, followed by one rounded
        // value per channel; the cells match the header only when the data log list has one entry
        // per channel.
        var quietGridVector = new GridVector();
        quietGridVector.Values.Add(new GridVectorItem() { Value = GetSoundClassName(DataLoggingEnvironmentType.Quiet), IsHeader = true });
        foreach (var feature in AdjustGainAdaptationFeatureValues(dataLogMemory.QuietGainReductionPerChannel, DataLoggingEnvironmentType.Quiet, environmentPercentages))
        {
            // Math.Round uses banker's rounding by default, so 2.5 shows as 2 and 3.5 as 4.
            quietGridVector.Values.Add(new GridVectorItem() { Value = Math.Round(feature).ToString(CultureInfo.CurrentCulture) });
        }

        var noisyGridVector = new GridVector();
        noisyGridVector.Values.Add(new GridVectorItem() { Value = GetSoundClassName(DataLoggingEnvironmentType.Noise), IsHeader = true });
        foreach (var feature in AdjustGainAdaptationFeatureValues(dataLogMemory.NoiseOnlyGainReductionPerChannel, DataLoggingEnvironmentType.Noise, environmentPercentages))
        {
            noisyGridVector.Values.Add(new GridVectorItem() { Value = Math.Round(feature).ToString(CultureInfo.CurrentCulture) });
        }

        var noiseManagementGridVector = new GridVector();
        noiseManagementGridVector.Values.Add(new GridVectorItem() { Value = GetSoundClassName(DataLoggingEnvironmentType.NoiseManagement), IsHeader = true });
        foreach (var feature in AdjustGainAdaptationFeatureValues(dataLogMemory.NoiseManagementGainReductionPerChannel, DataLoggingEnvironmentType.NoiseManagement, environmentPercentages))
        {
            noiseManagementGridVector.Values.Add(new GridVectorItem() { Value = Math.Round(feature).ToString(CultureInfo.CurrentCulture) });
        }

        var machineGridVector = new GridVector();
        machineGridVector.Values.Add(new GridVectorItem() { Value = GetSoundClassName(DataLoggingEnvironmentType.Machinery), IsHeader = true });
        foreach (var feature in AdjustGainAdaptationFeatureValues(dataLogMemory.MachineNoiseGainReductionPerChannel, DataLoggingEnvironmentType.Machinery, environmentPercentages))
        {
            machineGridVector.Values.Add(new GridVectorItem() { Value = Math.Round(feature).ToString(CultureInfo.CurrentCulture) });
        }

        var windGridVector = new GridVector();
        windGridVector.Values.Add(new GridVectorItem() { Value = GetSoundClassName(DataLoggingEnvironmentType.Wind), IsHeader = true });
        foreach (var feature in AdjustGainAdaptationFeatureValues(dataLogMemory.WindNoiseGainReductionPerChannel, DataLoggingEnvironmentType.Wind, environmentPercentages))
        {
            windGridVector.Values.Add(new GridVectorItem() { Value = Math.Round(feature).ToString(CultureInfo.CurrentCulture) });
        }

        // The row order is fixed: quiet, noise only, noise management, machinery, wind.
        gainAdaptationGridVectors.Add(quietGridVector);
        gainAdaptationGridVectors.Add(noisyGridVector);
        gainAdaptationGridVectors.Add(noiseManagementGridVector);
        gainAdaptationGridVectors.Add(machineGridVector);
        gainAdaptationGridVectors.Add(windGridVector);

        return gainAdaptationGridVectors;
    }

    private double[] AdjustGainAdaptationFeatureValues(IReadOnlyList<double> values, DataLoggingEnvironmentType soundClass, EnvironmentPercentages percentages)
    {
        // Works on a copy, so zeroing never writes into the data log's list.
        var adjustedValues = values.ToArray();

        var percentage = percentages.GetPercentage(soundClass);
        // A sound class with a percentage above zero keeps its values; at zero or below every
        // channel becomes 0, so machinery at 0% shows a row of zeros.
        var isExtinctEnvironment = percentage > 0;
        for (var i = 0; i < adjustedValues.Length; i++)
        {
            if (!isExtinctEnvironment)
            {
                adjustedValues[i] = 0;
            }
        }

        return adjustedValues;
    }

    private string GetSoundClassName(DataLoggingEnvironmentType environment)
    {
        // Only the five sound classes used by the value rows are mapped, and any other type
        // throws.
        switch (environment)
        {
            case DataLoggingEnvironmentType.Quiet:
                return UITranslator.GetString(ProFitStringKeys.EnvironmentLevelComponent_Quiet);
            case DataLoggingEnvironmentType.Noise:
                return UITranslator.GetString(ProFitStringKeys.Environment_NoiseOnly);
            case DataLoggingEnvironmentType.NoiseManagement:
                return UITranslator.GetString(ProFitStringKeys.EnvironmentLevelComponent_NoiseManagement);
            case DataLoggingEnvironmentType.Machinery:
                return UITranslator.GetString(ProFitStringKeys.Machinery);
            case DataLoggingEnvironmentType.Wind:
                return UITranslator.GetString(ProFitStringKeys.EnvironmentLevelComponent_Wind);
            default:
                throw new Exception("Other environments are not used here");
        }
    }
}
