/*
 * Builds a CSV report from named frequency curves and writes it to a numbered file in the user's
 * Documents folder, then opens that file through the shell. ExportCSV writes a header block first,
 * which AppendHeaders collects row by row through FillInHeaderInfo for the left and then the right
 * instrument. Three blank lines follow, and then AppendCurveData writes the curve table. The table
 * uses either every frequency found in any curve, with raw values, or the caller's frequencies,
 * with each curve interpolated onto them. SaveToCSV chooses the next free file number and returns
 * the path that ExportCSV opens.
 */
namespace ProFit.Application.TechnicalToolbox;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;

using ProFitStringEnums;

public static class ExportToCSV
{
    /// <summary>
    /// Either instrument may be null, and that side is then left out of the header. A null
    /// frequenciesToExport means the table uses every frequency present in any curve instead of a
    /// fixed list.
    /// </summary>
    public static void ExportCSV(
        IFittingInstrument? leftFittingInstrument,
        IFittingInstrument? rightFittingInstrument,
        IReadOnlyList<NamedCurve> namedCurves,
        IReadOnlyList<int>? frequenciesToExport)
    {
        var stringBuilder = new StringBuilder();
        AppendHeaders(stringBuilder, leftFittingInstrument, rightFittingInstrument);
        // The three blank lines separate the header block from the table, so the table starts on a
        // row of its own.
        stringBuilder.AppendLine();
        stringBuilder.AppendLine();
        stringBuilder.AppendLine();

        AppendCurveData(stringBuilder, namedCurves, frequenciesToExport);

        // UseShellExecute hands the saved path to the shell, which opens it in whatever program is
        // associated with .csv files.
        _ = Process.Start(new ProcessStartInfo(SaveToCSV(stringBuilder.ToString())) { UseShellExecute = true });
    }

    private static void AppendCurveData(
        StringBuilder csv,
        IReadOnlyList<NamedCurve> namedCurves,
        IReadOnlyList<int>? frequenciesToExport)
    {
        // Each key is a frequency and becomes one table row. Its list holds one entry per curve,
        // in namedCurves order, so entry n belongs to the column headed by the n-th name.
        var csvRows = new Dictionary<int, List<double?>>();

        // Each name is preceded by a comma, which leaves the first cell empty above the frequency
        // column and puts each name above its value column.
        foreach (string name in namedCurves.Select(nc => nc.Name))
        {
            csv.Append(',');
            csv.Append('"');
            csv.Append(name);
            csv.Append('"');
        }

        csv.AppendLine();

        if (frequenciesToExport == null)
        {
            // This is the union of all curve keys. For example, curves keyed {250, 500} and {500,
            // 1000} give {250, 500, 1000}, which are then sorted ascending so rows are added in
            // rising frequency. With no curves the list is empty, and only the name line is
            // written.
            var allFrequencies = namedCurves.Aggregate(
                new List<int>(),
                (list, namedCurve) => list.Union(namedCurve.Curve.Keys).Distinct().ToList());
            allFrequencies.Sort();

            foreach (int freq in allFrequencies)
            {
                csvRows[freq] = [];
            }

            // Curves form the outer loop so that every row gets exactly one entry per curve, in
            // column order. A curve lacking a frequency adds null, which later becomes an empty
            // cell; in the example above, row 250 gets a value for the first curve and an empty
            // cell for the second.
            foreach (var curveFreqDict in namedCurves.Select(nc => nc.Curve))
            {
                foreach (int freq in allFrequencies)
                {
                    if (curveFreqDict.ContainsKey(freq))
                    {
                        csvRows[freq].Add(curveFreqDict[freq]);
                    }
                    else
                    {
                        csvRows[freq].Add(null);
                    }
                }
            }
        }
        else
        {
            foreach (int freq in frequenciesToExport)
            {
                csvRows[freq] = [];
            }

            foreach (var curveFreqDict in namedCurves.Select(nc => nc.Curve))
            {
                // In this branch every row has a value for every curve, because each curve is
                // resampled onto the requested frequencies rather than read directly.
                AddCurveToCSVRows(csvRows, frequenciesToExport, curveFreqDict);
            }
        }

        // A row is written as the frequency followed by a comma and a value for each curve. A null
        // value leaves nothing between two commas. InvariantCulture keeps '.' as the decimal mark,
        // so a culture that uses a decimal comma cannot split one value across two cells.
        foreach (var keyValuePair in csvRows)
        {
            csv.Append(keyValuePair.Key);
            foreach (var value in keyValuePair.Value)
            {
                csv.Append(',');

                if (value is not null)
                {
                    csv.Append(value.Value.ToString(CultureInfo.InvariantCulture));
                }
            }

            csv.AppendLine();
        }
    }

    /// <summary>
    /// Rebuilds the curve as a Spectrum and resamples it linearly onto frequenciesToExport, using
    /// horizontal extension for frequencies outside the curve's range. It then adds one value to
    /// each requested row. For a .NET Dictionary, Keys and Values enumerate in matching order,
    /// which keeps each value paired with its frequency. The caller must already have created a
    /// list in csvRows for every requested frequency.
    /// </summary>
    private static void AddCurveToCSVRows(
        Dictionary<int, List<double?>> csvRows,
        IReadOnlyList<int> frequenciesToExport,
        Dictionary<int, double> freqDictionary)
    {
        var frequencyDefinition = new SpectrumDefinition(freqDictionary.Keys);
        var adaptedCurve = new Spectrum(freqDictionary.Values, frequencyDefinition)
            .AdaptWithInterpolation(
                new SpectrumDefinition(frequenciesToExport),
                InterpolationAlgorithm.Linear,
                ExtrapolationMethod.HorizontalExtension);

        foreach (var freq in frequenciesToExport)
        {
            csvRows[freq].Add(adaptedCurve[freq]);
        }
    }

    /// <summary>
    /// headerInfo holds one list of text fragments per CSV line, and the fragments are joined with
    /// no separator. When both instruments are present, ",,," is appended to every line the left
    /// side filled, so the right side's text starts three columns further over. The right side then
    /// appends to the same lines by index. A line that only the right side reaches gets no ",,,"
    /// and starts in the first column.
    /// </summary>
    private static void AppendHeaders(
        StringBuilder csv,
        IFittingInstrument? leftFittingInstrument,
        IFittingInstrument? rightFittingInstrument)
    {
        #region Header

        List<List<string>> headerInfo = [];

        if (leftFittingInstrument != null)
        {
            FillInHeaderInfo(headerInfo, leftFittingInstrument);

            if (rightFittingInstrument != null)
            {
                for (int i = 0; i < headerInfo.Count; i++)
                {
                    headerInfo[i].Add(",,,");
                }
            }
        }

        if (rightFittingInstrument != null)
        {
            FillInHeaderInfo(headerInfo, rightFittingInstrument);
        }

        foreach (var item in headerInfo)
        {
            foreach (var sub in item)
            {
                csv.Append(sub);
            }

            csv.AppendLine();
        }

        #endregion Header
    }

    private static void FillInHeaderInfo(List<List<string>> headerInfo, IFittingInstrument instrument)
    {
        int i = 0;
        // Each GetList call with i++ claims the next line. Lines are optional for directionality
        // and one is added per electro-acoustic part, so the two instruments can produce different
        // line counts, and their later lines need not pair up by topic.
        GetList(headerInfo, i++).Add(GetProductInfo(instrument));
        GetList(headerInfo, i++).Add("Display Mode: " + GetYAxisTitle(instrument));
        GetList(headerInfo, i++).Add("StimulusMode: " + instrument.ModelAndTargetParameters.InputStimulus);
        GetList(headerInfo, i++).Add(GetAcousticItems(instrument));
        GetList(headerInfo, i++).Add(GetAcousticModelOptimization(instrument));

        var virtualHearingAid = instrument.VirtualHearingAid;
        // The directionality line appears only when the feature component exists and the circuit
        // configuration is directional.
        if (virtualHearingAid.GetComponent<IDirectionalityFeature>() is { } directionalityFeature
            && virtualHearingAid.HearingAidConfiguration.CircuitConfiguration.IsDirectional)
        {
            GetList(headerInfo, i++).Add("Directionality Mode: " + directionalityFeature.FeaturePresets[instrument.CurrentPresetIndex].DirectionalityMode.Position);
        }

        var fittingConfigurationFeature = virtualHearingAid.GetComponent<IFittingConfigurationFeature>();
        var fittingFormulaName = fittingConfigurationFeature.GetFittingFormulaForPreset(instrument.CurrentPresetIndex);
        var fittingFormulaNameCatLabel = fittingConfigurationFeature.FittingFormula.GetCatLabelForCurrentPosition();
        GetList(headerInfo, i++).Add($"Fitting Formula Mode: {fittingFormulaName.Name} ({fittingFormulaNameCatLabel})");

        GetList(headerInfo, i++).Add("RECD Source Mode: " + virtualHearingAid.GetComponent<IFittingFormulaOptions>().RealEarCouplerDifferenceType);
        GetList(headerInfo, i++).Add("Pro Fit Version: " + VersionNumberProvider.Instance.ProFitDisplayVersion);
        // The firmware version is shown only for an instrument with a serial number; otherwise the
        // cell reads "<Simulated>".
        GetList(headerInfo, i++).Add("Firmware Version: " + (instrument.SerialNumber != null ? instrument.FirmwareVersion?.ToString() : "<Simulated>"));
        GetList(headerInfo, i++).Add("Firmware Configuration Version: " + virtualHearingAid.FirmwareConfigurationVersion);
        GetList(headerInfo, i++).Add("LPI Version: " + instrument.VirtualHearingAid.LogicalParameterInterfaceVersion);

        var marketedConfig = instrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey.GetMarketedConfiguration();
        // For the BTE_MINIREIC3 shell code the matrix power level stands alone. Every other shell
        // code gets the translated power-level label in front of it.
        var powerLevel = new StringBuilder(
            marketedConfig.ShellCode == ShellCode.BTE_MINIREIC3
            ? marketedConfig.MatrixPowerLevel
            : $"{UITranslator.GetString(ProFitStringKeys.Common_PowerLevel)} {marketedConfig.MatrixPowerLevel}");
        GetList(headerInfo, i++).Add($"Power Level: {powerLevel}");

        var designDetails = NGDataUtils.RepositoryContainer
            .GetRepository<IInstrumentConfigurationProvider>()
            .LookupHearingAidDesignDetails(virtualHearingAid.HearingAidConfiguration.HearingAidConfigurationId);

        GetList(headerInfo, i++).Add("Design: " + designDetails?.Description);

        if (designDetails?.ElectroAcousticParts != null)
        {
            foreach (var part in designDetails.ElectroAcousticParts)
            {
                GetList(headerInfo, i++).Add("Design-" + part.PartType + ": " + part.PartName);
            }
        }

        var directional = marketedConfig.CircuitConfiguration.IsDirectional ? UITranslator.GetString(ProFitStringKeys.Feature_Directionality) : UITranslator.GetString(ProFitStringKeys.Feature_NonDirectional);
        GetList(headerInfo, i++).Add("Directional Support: " + directional);
        GetList(headerInfo, i++).Add("Hardware ParameterSet Style: " + instrument.VirtualHearingAid.HearingAidConfiguration.HardwareParameterSetStyle);

        // Commas in the configuration text become semicolons so the whole text stays in one CSV
        // cell.
        GetList(headerInfo, i++).Add(marketedConfig.ToString().Replace(",", ";"));
        // This is the last line, so i is not advanced. DateTime.Now is local time, formatted in
        // the current culture.
        GetList(headerInfo, i).Add("Time of Export: " + DateTime.Now);
    }

    /// <summary>
    /// Grows the outer list with empty lines until index i exists, then returns that line. For
    /// example, with Count 3 and i = 5, three lines are added. This lets the first instrument
    /// create lines and the second reuse them.
    /// </summary>
    private static List<string> GetList(List<List<string>> nestedList, int i)
    {
        while (nestedList.Count <= i)
        {
            nestedList.Add([]);
        }

        return nestedList[i];
    }

    /// <summary>
    /// Returns only the label when the options feature or the side manager is missing. Otherwise it
    /// appends a " Name = value;" pair for each option whose Enabled flag is true, in a fixed
    /// order.
    /// </summary>
    private static string GetAcousticItems(IFittingInstrument instrument)
    {
        var optionsSideManager = instrument.AcousticOptionSideManager;
        var optionsFeature = instrument.VirtualHearingAid?.GetComponent<IAcousticOptionsFeature>();
        var stringBuilder = new StringBuilder("Physical Acoustic Options:");

        if (optionsFeature == null || optionsSideManager == null)
        {
            return stringBuilder.ToString();
        }

        if (optionsFeature.BteConnector?.Enabled == true)
        {
            _ = stringBuilder.Append(FormattableString.Invariant($" BteConnector = {optionsSideManager.GetBTEConnectorString()};"));
        }

        if (optionsFeature.TubeSize?.Enabled == true)
        {
            _ = stringBuilder.Append(FormattableString.Invariant($" TubeSize = {optionsSideManager.GetTubeSizeString()};"));
        }

        if (optionsFeature.RicReceiverType?.Enabled == true)
        {
            _ = stringBuilder.Append(FormattableString.Invariant($" RicReceiverType = {optionsFeature.RicReceiverType.Position};"));
        }

        if (optionsFeature.Earpiece?.Enabled == true)
        {
            _ = stringBuilder.Append(FormattableString.Invariant($" Earpiece = {optionsFeature.Earpiece.Position};"));
        }

        if (optionsFeature.Earbud?.Enabled == true)
        {
            _ = stringBuilder.Append(FormattableString.Invariant($" Earbud = {optionsFeature.Earbud.Position};"));
        }

        if (optionsFeature.ModelingVent?.Enabled == true)
        {
            _ = stringBuilder.Append(FormattableString.Invariant($" Vent = {optionsFeature.ModelingVent.Position};"));
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// The sub-feature is tested against three interfaces. If more than one reports a measurement,
    /// V1 wins over V2 and V2 over V3, following the if/else order below. If none does, the text
    /// reads "Not Active".
    /// </summary>
    private static string GetAcousticModelOptimization(IFittingInstrument instrument)
    {
        var optionsFeature = instrument.VirtualHearingAid?.GetComponent<IAcousticOptionsFeature>();
        var amoSubfeature = instrument.VirtualHearingAid?.GetComponent<IMeasuredRealEarDataFeature>()?.AcousticModelOptimizationSubFeature;
        var amoSubfeatureV1 = amoSubfeature as IAcousticModelOptimizationV1SubFeature;
        var amo1HasMeasurement = amoSubfeatureV1 is not null && amoSubfeatureV1.IsMeasuredVentCorrectionEnabled;

        var amoSubfeatureV2 = amoSubfeature as IAcousticModelOptimizationV2SubFeature;
        var amo2HasMeasurement = amoSubfeatureV2 is not null && amoSubfeatureV2.IsTalnomexBasedAcousticModelingEnabled;

        var amoSubfeatureV3 = amoSubfeature as IAcousticModelOptimizationV3SubFeature;
        var amo3HasMeasurement = amoSubfeatureV3 is not null && amoSubfeatureV3.IsAutoFitDataInUse;

        var stringBuilder = new StringBuilder("Acoustic Model Optimization:");

        if (!amo1HasMeasurement && !amo2HasMeasurement && !amo3HasMeasurement)
        {
            _ = stringBuilder.Append(" Not Active");
            return stringBuilder.ToString();
        }

        if (amo1HasMeasurement)
        {
            _ = stringBuilder.Append(" AMO 1.0 Active; Recommendation = ");
            // The AMO 1.0 recommendation names the earbud when EarbudForVentOut is known and
            // otherwise the vent. It is prefixed with the receiver type when that is known, giving
            // text such as "Recommendation = <receiver> <earbud> Earbud".
            string earbudOrVent = optionsFeature.EarbudForVentOut != Earbud.Unknown ? nameof(Earbud) : "Vent";
            string earbudOrModelingVentOut = optionsFeature.EarbudForVentOut != Earbud.Unknown ? optionsFeature.EarbudForVentOut.ToString() : optionsFeature.ModelingVentForVentOut.ToString();

            if (optionsFeature.RicReceiverTypeForVentOut != RicReceiverType.Unknown)
            {
                _ = stringBuilder.Append(FormattableString.Invariant($"{optionsFeature.RicReceiverTypeForVentOut} "));
            }

            _ = stringBuilder.Append(FormattableString.Invariant($"{earbudOrModelingVentOut} {earbudOrVent}"));
        }
        else if (amo2HasMeasurement)
        {
            _ = stringBuilder.Append(FormattableString.Invariant($" AMO 2.0 Active; Modeling Index = {(amoSubfeature as IAcousticModelOptimizationV2SubFeature)?.TalnomexBasedAcousticModelingIndex}"));
        }
        else if (amo3HasMeasurement)
        {
            _ = stringBuilder.Append(FormattableString.Invariant($" AutoFit Data In Use"));
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Returns an empty string when there is no virtual hearing aid. Otherwise it joins side,
    /// product name, style, style name, matrix and circuit name with spaces. fitDepth is null when
    /// the acoustic-options feature or its fit-depth option is absent, and that null is passed on
    /// to GetMarketedStyleName.
    /// </summary>
    private static string GetProductInfo(IFittingInstrument instrument)
    {
        if (instrument.VirtualHearingAid is null)
        {
            return string.Empty;
        }

        FitDepth? fitDepth = instrument.MarketedHearingAidController.HearingAidController.VirtualHearingAid.GetComponent<IAcousticOptionsFeature>()?.FitDepth?.Position;
        var marketedConfigurationKey = instrument.MarketedHearingAidController.MarketedHearingAidConfigurationKey;
        var marketedConfiguration = marketedConfigurationKey.GetMarketedConfiguration();
        var stringBuilder = new StringBuilder();

        _ = stringBuilder
            .Append(instrument.Side)
            .Append(" Product: ")
            .Append(marketedConfigurationKey.GetMarketedProductAndSeriesNamesAsZenrovioUsa().Item1)
            .Append(' ')
            .Append(marketedConfiguration.Style)
            .Append(' ')
            .Append(marketedConfiguration.GetMarketedStyleName(fitDepth))
            .Append(' ')
            .Append(marketedConfiguration.Matrix)
            .Append(' ')
            .Append(marketedConfiguration.CircuitConfiguration.Name);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// This may return null, in which case the "Display Mode: " line ends after the label.
    /// </summary>
    private static string? GetYAxisTitle(IFittingInstrument instrument)
    {
        return CommonFittingDataFunctions.GetYAxisDisplayName(instrument.VirtualHearingAid, instrument.ModelAndTargetParameters.Coupler, instrument.ModelAndTargetParameters.LevelUnit);
    }

    /// <summary>
    /// Scans the Documents folder for paths that contain AcousticData followed by digits and
    /// ".csv", and adds one to the highest number found. With no match, DefaultIfEmpty(1) yields 1,
    /// so the first file is AcousticData2.csv. With AcousticData3 and AcousticData7 present, the
    /// next is AcousticData8. A digit run too large for int makes int.Parse throw, and the export
    /// stops.
    /// </summary>
    private static string SaveToCSV(string csv)
    {
        string docPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        var regex = new Regex(@"AcousticData(\d+)\.csv");
        int nextValue = Directory.GetFiles(docPath)
            .Select(s => regex.Match(s))
            .Where(c => c.Success)
            .Select(c => int.Parse(c.Groups[1].Value, CultureInfo.InvariantCulture)).DefaultIfEmpty(1).Max() + 1;

        string csvPath = Path.Combine(docPath, string.Format(CultureInfo.InvariantCulture, "AcousticData{0}.csv", nextValue));

        // File.WriteAllText writes UTF-8 without a byte-order mark and replaces any existing file
        // at that path.
        File.WriteAllText(csvPath, csv);

        return csvPath;
    }
}
