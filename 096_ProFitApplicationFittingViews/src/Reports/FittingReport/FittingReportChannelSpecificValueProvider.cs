/*
 * Builds the per-memory channel tables for the fitting report. For each fitting preset, and
 * optionally the auto-streaming source, it produces a ChannelData. Its first row holds the memory
 * title and the channel center frequencies, and each later row is one labelled value row per
 * input-level curve or compression-ratio row. The values come from input-level models created the
 * way the dual-compression fine-tuning view creates them, then refreshed from the instrument's
 * MECO controls and from modeled speech-gain and MPO-output spectra. The cached MECO product
 * channel list sets the frequency columns of the header and the cells of each value row. A
 * disabled preset yields a block that holds only its title cell.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FineTuning.TablesView;
using ProFit.Application.FittingViews.Reports.FittingReport.Data;
using ProFit.Framework.Utils;
using CurveInputLevel = ProFit.Application.FittingLogicCore.CurveInputLevel;
using PRINOZO.Common.ComponentFramework.Data;
using ProFitStringEnums;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingViews.Reports.FittingReport;

public class FittingReportChannelSpecificValueProvider
{
    /// <summary>
    /// When true, GetChannelSpecificValues appends a streaming block, but only if the instrument
    /// returns MECO controls for the auto-streaming source.
    /// </summary>
    private readonly bool _includeStreaming;
    private readonly IFittingInstrument _fittingInstrument;
    private readonly IMecoFeature _mecoFeature;
    /// <summary>
    /// Used both to build the header's frequency columns and to create the input-level models, so
    /// header cells and value cells come from the same channel list.
    /// </summary>
    private readonly IReadOnlyList<IProductChannel> _mecoProductChannels;

    public FittingReportChannelSpecificValueProvider(
        IFittingInstrument fittingInstrument, bool includeStreaming)
    {
            
        _includeStreaming = includeStreaming;
        _fittingInstrument = fittingInstrument.ThrowIfNull("fittingInstrument");
        _mecoFeature = fittingInstrument.VirtualHearingAid.GetComponent<IMecoFeature>();
        _mecoProductChannels = fittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels;
    }

    /// <summary>
    /// Inserts the localized display-values text as {0} and the label for the fixed SSN60 stimulus
    /// as {1} into the localized template.
    /// </summary>
    public string GetDisplayValuesText()
    { 
        const InputStimulusType inputLevel = InputStimulusType.SSN60;
        string inputLevelString = GetInputTypeString(inputLevel);
        const ProFitStringKeys localizationDisplayValuesString = ProFitStringKeys.FittingReportDisplayValuesText;
        string displayValuesText = UITranslator.GetString(localizationDisplayValuesString);

        return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.FittingReportDisplayValuesTemplateText), displayValuesText, inputLevelString);
    }

    /// <summary>
    /// Only MPO and SSN60 have labels; any other stimulus type yields an empty string.
    /// </summary>
    private string GetInputTypeString(InputStimulusType inputStimulus)
    {
        switch (inputStimulus)
        {
            case InputStimulusType.MPO:
                return UITranslator.GetString(ProFitStringKeys.FittingReportDisplayValuesMppeInputLevelText);
            case InputStimulusType.SSN60:
                return UITranslator.GetString(ProFitStringKeys.FittingGenderNeutral50Sound);
        }

        return string.Empty;
    }

    /// <summary>
    /// One entry per configured fitting preset, in configuration order, each converted to its MECO
    /// input source. The streaming block, when added, is always last. Disabled presets still
    /// produce an entry, which holds only its header row.
    /// </summary>
    public List<ChannelData> GetChannelSpecificValues()
    {
        var values = _fittingInstrument.VirtualHearingAid.PresetConfiguration.FittingPresets
            .Select(presetIndex => GetChannelData(presetIndex.ToMecoModelInputSource())).ToList();

        // The null check on the controls means an instrument without auto-streaming controls gets
        // no streaming block, even when _includeStreaming is true.
        if (_includeStreaming && _fittingInstrument.GetMecoControls(MecoModelInputSource.AutoStreaming) != null)
        {
            values.Add(GetChannelData(MecoModelInputSource.AutoStreaming));
        }

        return values;
    }

    private ChannelData GetChannelData(MecoModelInputSource inputSource)
    {
        IEnumerable<NamedValueCollection<string>> valuesForMemory = GetChannelSpecificValues(inputSource);

        return GetMemoryTitleAndChannels(valuesForMemory, inputSource);
    }

    /// <summary>
    /// Builds the memory title. A preset source gives a one-based number and the environment name,
    /// so preset index 0 with environment "Quiet" becomes "1 - Quiet". An auto-streaming preset
    /// shows only its name. The AutoStreaming source itself, which has no preset index, gets the
    /// localized stream label. Any other source gives an empty title.
    /// </summary>
    private string GetChannelSpecificValuesPresetEnvironmentName(MecoModelInputSource inputSource)
    {
        int? presetIndex = inputSource.ToOptionalPresetIndex();
        if (presetIndex != null)
        {
            string environmentName = _fittingInstrument.VirtualHearingAid.GetLocalizedCurrentEnvironmentName(presetIndex.Value);
            if (_fittingInstrument.VirtualHearingAid.IsAutoStreamingPreset(presetIndex.Value))
                return environmentName;
            return string.Format(CultureInfo.CurrentCulture, "{0} - {1}", presetIndex + 1, environmentName);
        }

        if (inputSource == MecoModelInputSource.AutoStreaming)
            return UITranslator.GetString(ProFitStringKeys.FittingGenderNeutralStream);

        return string.Empty;
    }

    /// <summary>
    /// Creates the memory's input-level models, passing whether the source is a dedicated music
    /// preset, then fills them from two spectrum sets. Speech gain spectra use the SSN60 stimulus
    /// in the RIES2cc coupler. MPO output spectra use the MPO stimulus in the BE1993 coupler. Each
    /// of the three input levels is first passed through the modeling service's validation for this
    /// source, the same way GetChannelSpecificValues derives the levels it uses for row labels.
    /// </summary>
    private IEnumerable<InputLevelModel> GetChannelInformationFromFineTuningViewModel(IFittingInstrument fi, MecoModelInputSource inputSource)
    {
        List<InputLevelModel> inputLevels = DualCompressionFittingViewModel.CreateInputLevelModelsForMemory(_mecoProductChannels, 
            fi.VirtualHearingAid.IsDedicatedMusicPreset(inputSource)).AsList();

        CouplerMode coupler = CouplerMode.RIES2cc;
        InputStimulusType stimulusType = InputStimulusType.SSN60;

        var modeling = _fittingInstrument.VirtualHearingAid.GetComponent<IModelingResponseService>();
        int softInputLevel = modeling.GetValidInputLevel(_fittingInstrument.ModelAndTargetParameters.SoftInputLevel, inputSource);
        int averageInputLevel = modeling.GetValidInputLevel(
            _fittingInstrument.ModelAndTargetParameters.AverageInputLevel, inputSource);
        int loudInputLevel = modeling.GetValidInputLevel(_fittingInstrument.ModelAndTargetParameters.LoudInputLevel, inputSource);

        MainstayModelSpectrums speechSpectrums = new ModelGainSpectrums(fi.VirtualHearingAid, inputSource,
            stimulusType, coupler, softInputLevel, averageInputLevel, loudInputLevel);

        // The coupler and stimulus variables are reused, so they must be reassigned before the
        // output spectra are built.
        coupler = CouplerMode.BE1993;
        stimulusType = InputStimulusType.MPO;
        MainstayModelSpectrums sinusiodSpectrums = new ModelOutputSpectrums(fi.VirtualHearingAid, inputSource,
            stimulusType, coupler, softInputLevel, averageInputLevel, loudInputLevel);

        RefreshInputLevelModels(fi.GetMecoControls(inputSource), inputLevels, speechSpectrums, sinusiodSpectrums);
        return inputLevels;
    }

    /// <summary>
    /// Refreshes at most one model per row kind: the first one matching each kind. Soft, average
    /// and loud rows take the matching speech gain spectrum. The max curve takes the MPO output
    /// spectrum, and only it passes true. The CR1 and CR2 rows are refreshed without a spectrum.
    /// Kinds with no model are skipped, and any further duplicate models stay unrefreshed.
    /// </summary>
    private void RefreshInputLevelModels(IMecoControls mecoControls, IList<InputLevelModel> inputLevels, MainstayModelSpectrums speechSpectrums, MainstayModelSpectrums sinusioidSpectrums)
    {
        Spectrum spectrum = speechSpectrums.SoftSpectrum;

        InputLevelModel? inputLevelModel = inputLevels.FirstOrDefault(l => l.CurveInputLevel == CurveInputLevel.SoftCurve);
        if (inputLevelModel is not null)
            DualCompressionFittingViewModel.RefreshInputLevelModel(mecoControls, inputLevelModel, spectrum, false);

        inputLevelModel = inputLevels.FirstOrDefault(l => l.CurveInputLevel == CurveInputLevel.AverageCurve);
        if (inputLevelModel is not null)
        {
            spectrum = speechSpectrums.MediumSpectrum;
            DualCompressionFittingViewModel.RefreshInputLevelModel(mecoControls, inputLevelModel, spectrum, false);
        }

        inputLevelModel = inputLevels.FirstOrDefault(l => l.CurveInputLevel == CurveInputLevel.LoudCurve);
        if (inputLevelModel is not null)
        {
            spectrum = speechSpectrums.LoudSpectrum;
            DualCompressionFittingViewModel.RefreshInputLevelModel(mecoControls, inputLevelModel, spectrum, false);
        }

        inputLevelModel = inputLevels.FirstOrDefault(l => l.CurveInputLevel == CurveInputLevel.MaxMethodeCurve);
        if (inputLevelModel is not null)
        {
            spectrum = sinusioidSpectrums.MaxSpectrum;
            DualCompressionFittingViewModel.RefreshInputLevelModel(mecoControls, inputLevelModel, spectrum, true);
        }

        // Compression-ratio rows have no spectrum and are refreshed from the MECO controls alone.
        inputLevelModel = inputLevels.FirstOrDefault(l => l.IsCr1);
        if (inputLevelModel is not null)
            DualCompressionFittingViewModel.RefreshInputLevelModel(mecoControls, inputLevelModel, null, false);

        inputLevelModel = inputLevels.FirstOrDefault(l => l.IsCr2);
        if (inputLevelModel is not null)
            DualCompressionFittingViewModel.RefreshInputLevelModel(mecoControls, inputLevelModel, null, false);
    }

    /// <summary>
    /// An empty list for a disabled preset makes GetMemoryTitleAndChannels return only the header
    /// row. Sources without a preset index, such as streaming, skip this check.
    /// </summary>
    private IEnumerable<NamedValueCollection<string>> GetChannelSpecificValues(MecoModelInputSource inputSource)
    {
        var channelGains = new List<NamedValueCollection<string>>();

        int? presetIndex = inputSource.ToOptionalPresetIndex();
        if (presetIndex != null && !_fittingInstrument.VirtualHearingAid.IsPresetEnabled(presetIndex.Value))
            return channelGains;

        IModelingResponseService modelingService = _fittingInstrument.VirtualHearingAid.GetComponent<IModelingResponseService>();
        int softInputLevel = modelingService.GetValidInputLevel(_fittingInstrument.ModelAndTargetParameters.SoftInputLevel, inputSource);
        int averageInputLevel = modelingService.GetValidInputLevel(
            _fittingInstrument.ModelAndTargetParameters.AverageInputLevel, inputSource);
        int loudInputLevel = modelingService.GetValidInputLevel(_fittingInstrument.ModelAndTargetParameters.LoudInputLevel, inputSource);

        channelGains.AddRange(GetChannelsInfoForDualCompression(inputSource, softInputLevel, averageInputLevel, loudInputLevel));

        return channelGains;
    }

    /// <summary>
    /// Produces one named row per input-level model, in the model order. The name comes from
    /// GetChannelAdjustmentElementName, and each cell value is formatted with the invariant culture
    /// rather than the UI culture.
    /// </summary>
    private IList<NamedValueCollection<string>> GetChannelsInfoForDualCompression(
        MecoModelInputSource inputSource, int softInputLevel, int averageInputLevel, int loudInputLevel)
    {
        IEnumerable<InputLevelModel> inputLevels = GetChannelInformationFromFineTuningViewModel(_fittingInstrument, inputSource);

        var namedValues = new List<NamedValueCollection<string>>();
        foreach (InputLevelModel inputLevel in inputLevels)
        {
            namedValues.Add(new NamedValueCollection<string>
                (GetChannelAdjustmentElementName(inputLevel, softInputLevel, averageInputLevel, loudInputLevel),
                inputLevel.Cells.Select(cell => cell.Value.ToString(CultureInfo.InvariantCulture))));
        }

        return namedValues;
    }

    /// <summary>
    /// Speech curves insert their validated level into a localized template; for example, an
    /// average level of 65 fills the medium-sound template's {0}. The max curve uses the MPO label.
    /// A Base row gets the moderate-compression label when it is CR1, and otherwise the ratio
    /// label. Any other curve level gets an empty name.
    /// </summary>
    private static string GetChannelAdjustmentElementName(InputLevelModel inputLevel, int softInputLevel, int averageInputLevel, int loudInputLevel)
    {
        switch (inputLevel.CurveInputLevel)
        {
            case CurveInputLevel.AverageCurve:
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.FittingGenderNeutralMediumSound), averageInputLevel);
            case CurveInputLevel.LoudCurve:
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.FittingGenderNeutralLoudSound), loudInputLevel);
            case CurveInputLevel.MaxMethodeCurve:
                return GetMpoChannelSpecificValueLabel();
            case CurveInputLevel.SoftCurve:
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.FittingGenderNeutralQuietSound), softInputLevel);
            case CurveInputLevel.Base:
                // This case already guarantees Base, so the check here reduces to IsCr1.
                if (IsModerateCompressionRatio(inputLevel))
                {
                    return UITranslator.GetString(ProFitStringKeys.FittingGenderNeutralModerateCompressionRatio);
                }
                return UITranslator.GetString(ProFitStringKeys.FitRatioLabel);
        }
        return string.Empty;
    }

    private static string GetMpoChannelSpecificValueLabel()
    {
        return UITranslator.GetString(ProFitStringKeys.FittingGenderNeutralMaximumPowerOutput);
    }

    private static bool IsModerateCompressionRatio(InputLevelModel inputLevel)
    {
        if (inputLevel.CurveInputLevel != CurveInputLevel.Base)
        {
            return false;
        }

        return inputLevel.IsCr1;
    }

    /// <summary>
    /// The title-and-frequency row always comes first. Each named row becomes a grid row holding
    /// its name followed by its values. An entry with no values becomes an empty GridVector, which
    /// keeps a blank row in its place.
    /// </summary>
    private ChannelData GetMemoryTitleAndChannels(IEnumerable<NamedValueCollection<string>> memoryInfo, MecoModelInputSource inputSource)
    {
        GridVector titleAndFrequencies = GetTitleAndFrequencies(inputSource, _fittingInstrument.VirtualHearingAid);

        var channelData = new ChannelData();
        channelData.Values.Add(titleAndFrequencies);

        // An empty sequence, as GetChannelSpecificValues returns for disabled presets, leaves only
        // the header row.
        if (memoryInfo != null && !memoryInfo.Any())
        {
            return channelData;
        }
        //add channel adjustment gain values
        channelData.Values.AddRange(memoryInfo.Select(channelInfo =>
        {
            if (!channelInfo.Values.Any())
            {
                return new GridVector();
            }
            var values = new GridVector
            {
                Values =
                {
                    new GridVectorItem { Value = channelInfo.Name }
                }

            };

            values.Values.AddRange(channelInfo.Values.Select(value => new GridVectorItem { Value = value }));

            return values;
        }));

        return channelData;
    }

    /// <summary>
    /// The first header cell is the memory title. It is followed by one header cell per MECO
    /// product channel, holding that channel's display center frequency converted by the report
    /// view model's helper. For a disabled preset, the row stops after the title cell.
    /// </summary>
    private GridVector GetTitleAndFrequencies(MecoModelInputSource inputSource, IVirtualHearingAid virtualHearingAid)
    {

        var titleAndFrequencies = new GridVector();
        titleAndFrequencies.Values.Add(new GridVectorItem
        {
            IsHeader = true,
            Value =  GetChannelSpecificValuesPresetEnvironmentName(inputSource)
        });

        int? presetIndex = inputSource.ToOptionalPresetIndex();
        if (presetIndex != null && !virtualHearingAid.IsPresetEnabled(presetIndex.Value))
        {
            return titleAndFrequencies;
        }

        titleAndFrequencies.Values.AddRange(_mecoProductChannels.Select(channel =>
        {
            var centerFrequency = string.Empty;
            centerFrequency = FittingReportViewModel.GetFrequencyStringFromId(channel.DisplayCenterFrequency);

            return new GridVectorItem { IsHeader = true, Value = centerFrequency };
        }));

        return titleAndFrequencies;
    }
}
