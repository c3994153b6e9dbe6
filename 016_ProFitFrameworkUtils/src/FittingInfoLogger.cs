/*
 * Writes a per-side summary of a virtual hearing aid's fitting state to the common logger. Each
 * Log* method fetches one feature component through GetComponent, returns silently when the aid or
 * that component is missing, and sends formatted lines to the caller's action. The
 * partOfLoggingBlock flag chooses between two forms: compact lines inside an already opened block,
 * where the side is omitted and only the value goes through MakeSummaryString, and standalone
 * lines that name the side. LogFittingInformation opens one block and runs all eight sections into
 * it.
 */
namespace ProFit.Framework.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling;
using ProFit.Framework.Components;

public static class FittingInfoLogger
{
    /// <summary>
    /// Opens an Information-level block and passes its AppendLine as the sink for every section, so
    /// all sections land in that one block, which is closed when the using declaration ends the
    /// method.
    /// </summary>
    public static void LogFittingInformation(IVirtualHearingAid? vha, Side side, string? headerString = null)
    {
        // A null aid returns before any block is created, so nothing at all is logged.
        if (vha is null)
        {
            return;
        }

        // Only the block summary carries the header; the block title stays fixed, e.g. header
        // "After Fit" on Left gives summary "After Fit (Left)".
        headerString = headerString ?? "Fitting Information";

        using LoggingBlock loggingBlock = Logger.Common().CreateBlock(LogLevel.Information, "Fitting Information", $"{headerString} ({side})".MakeSummaryString());


        // Sections appear in this order. Each one returns without output when its feature is
        // absent, so the block can hold fewer lines than sections.
        LogAudiogramInfo            (vha, side, loggingBlock.AppendLine, true);
        LogFittingFormula           (vha, side, loggingBlock.AppendLine, true);
        LogAcousticOptionsInfo      (vha, side, loggingBlock.AppendLine, true);
        LogREMTargetMatchInfo       (vha, side, loggingBlock.AppendLine, true);
        LogProgramInfo              (vha, side, loggingBlock.AppendLine, true);
        LogExperienceInfo           (vha, side, loggingBlock.AppendLine, true);
        LogFrequencyTranslationInfo (vha, side, loggingBlock.AppendLine, true);
        LogFbcInfo                  (vha, side, loggingBlock.AppendLine, true);
    }

    public static void LogFittingFormula(IVirtualHearingAid? vha, Side side, Action<string> logMessageAction, bool partOfLoggingBlock)
    {
        // The null-conditional chain makes a missing aid, feature, setting or position all end in
        // the same silent return.
        FittingFormulaName? fittingFormulaName = vha?.GetComponent<IFittingConfigurationFeature>()?.FittingFormula?.Position;

        if (fittingFormulaName is null)
        {
            return;
        }

        // Standalone form puts the side into the summary text; block form writes plain text
        // because the block summary already names the side.
        if (!partOfLoggingBlock)
        {
            logMessageAction($"Fitting Formula ({side}): {fittingFormulaName}".MakeSummaryString());
        }
        else
        {
            logMessageAction(FormattableString.Invariant($"Fitting Formula: {fittingFormulaName}"));
        }
    }

    public static void LogAudiogramInfo(IVirtualHearingAid? vha, Side side, Action<string> logMessageAction, bool partOfLoggingBlock)
    {
        // Reads the audiogram for the requested side only.
        IAudiogram? audiogram = vha?.GetComponent<IPatientInformationFeature>()?.GetAudiogramForSide(side);
        if (audiogram is null)
        {
            return;
        }

        // Outside a block a header line names the side, and the three detail lines follow it.
        if (!partOfLoggingBlock)
        {
            logMessageAction($"Audiogram ({side})".MakeSummaryString());
        }

        // Point counts are built only in block mode, with a null threshold set counted as 0, e.g.
        // "0 points". Outside a block these strings are empty, so each line is the label followed
        // by the raw threshold text.
        string acsSummary = !partOfLoggingBlock ? "" : $"{audiogram.AirConductionThresholds?.Count ?? 0} points".MakeSummaryString();
        string bcsSummary = !partOfLoggingBlock ? "" : $"{audiogram.BoneConductionThresholds?.Count ?? 0} points".MakeSummaryString();
        string uclSummary = !partOfLoggingBlock ? "" : $"{audiogram.UncomfortableLevel?.Count ?? 0} points".MakeSummaryString();

        logMessageAction(FormattableString.Invariant($"ACs: {acsSummary} {audiogram.AirConductionThresholds}"));
        logMessageAction(FormattableString.Invariant($"BCs: {bcsSummary} {audiogram.BoneConductionThresholds}"));
        logMessageAction(FormattableString.Invariant($"UCL: {uclSummary} {audiogram.UncomfortableLevel}"));
    }
    
    public static void LogAcousticOptionsInfo(IVirtualHearingAid? vha, Side side, Action<string> logMessageAction, bool partOfLoggingBlock)
    {
        IAcousticOptionsFeature? acousticOptions = vha?.GetComponent<IAcousticOptionsFeature>();
        if(acousticOptions is null)
        {
            return;
        }

        if (!partOfLoggingBlock)
        {
            logMessageAction($"Acoustic Options ({side})".MakeSummaryString());
        }

        // The receiver type is logged only when the setting exists.
        if (acousticOptions.RicReceiverType is not null)
        {
            RicReceiverType rrt  = acousticOptions.RicReceiverType.Position;

            logMessageAction(FormattableString.Invariant($"Receiver Type: {rrt}"));
        }

        // With all three settings present, only one of earbud or vent is logged, chosen by the
        // earpiece position.
        if (acousticOptions.Earpiece is not null && acousticOptions.Earbud is not null && acousticOptions.ModelingVent is not null)
        {
            Earpiece tip    = acousticOptions.Earpiece.Position;
            Earbud   earbud = acousticOptions.Earbud   .Position;
            ModelingVent vent   = acousticOptions.ModelingVent .Position;

            logMessageAction(FormattableString.Invariant($"Earpiece: {tip}"));
            // An earbud earpiece logs the earbud model; any other earpiece logs the vent instead.
            logMessageAction(tip == Earpiece.Earbud
                ? FormattableString.Invariant($"Earbud: {earbud}")
                : FormattableString.Invariant($"Vent: {vent}"));
        }
        else if (acousticOptions.Earbud is not null)
        {
            // Reached when the earpiece or vent setting is missing but an earbud setting exists.
            Earbud earbud = acousticOptions.Earbud.Position;

            logMessageAction(FormattableString.Invariant($"Earbud: {earbud}"));
        }
        else if (acousticOptions.ModelingVent is not null)
        {
            // This branch logs the vent when the earbud is absent and a vent setting exists. If
            // neither exists, nothing is logged for them.
            ModelingVent vent = acousticOptions.ModelingVent!.Position;

            logMessageAction(FormattableString.Invariant($"Vent: {vent}"));
        }
    }

    public static void LogREMTargetMatchInfo(IVirtualHearingAid? vha, Side side, Action<string> logMessageAction, bool partOfLoggingBlock)
    {
        IAutoRealEarMeasurementSubFeature? autoRealEarMeasurementFeature = vha?.GetComponent<IMeasuredRealEarDataFeature>()?.AutoRealEarMeasurementSubFeature;

        if(autoRealEarMeasurementFeature is null)
        {
            return;
        }

        // Only these two flags of the real-ear sub-feature are read.
        bool useMeasuredModelError     = autoRealEarMeasurementFeature.UseMeasuredModelError;
        bool useMeasuredRealEarUnaidedGain = autoRealEarMeasurementFeature.UseMeasuredRealEarUnaidedGain;

        // Either flag alone counts as in use, e.g. model error false and REUG true gives "In use".
        string inUse = useMeasuredModelError || useMeasuredRealEarUnaidedGain ? "In use" : "Not in use";

        // Both flags are appended after the state in either form, so the detail is logged even
        // when the state is "Not in use".
        string summary = partOfLoggingBlock ? FormattableString.Invariant($"REM Data: {inUse.MakeSummaryString()}") : $"REM Data ({side}): {inUse}".MakeSummaryString();
        summary += FormattableString.Invariant($", Measured Model Error: {useMeasuredModelError}, Measured REUG: {useMeasuredRealEarUnaidedGain}");

        logMessageAction(summary);
    }

    public static void LogProgramInfo(IVirtualHearingAid? vha, Side side, Action<string> logMessageAction, bool partOfLoggingBlock)
    {
        IEnvironmentsFeature? envFeature = vha?.GetComponent<IEnvironmentsFeature>();

        if (envFeature is null)
        {
            return;
        }

        // Keyed by preset index, with mobile presets left out; ToDictionary throws on a duplicate
        // index.
        Dictionary<int, EnvironmentName?> dicPrograms =
            envFeature.FeaturePresets
                .Where(fp=>!vha!.PresetConfiguration.MobilePresets.Contains(fp.PresetIndex))
                .ToDictionary(fp => fp.PresetIndex, fp => fp.Environment.Position);

        // The count skips Disabled programs, but the loop below still lists them, e.g. four
        // presets with one Disabled logs "3 enabled" followed by four entries.
        int programCountForSummary = dicPrograms.Where(kvp=>kvp.Value != EnvironmentName.Disabled).Count();
        string programCountStr = FormattableString.Invariant($"{programCountForSummary} enabled");

        StringBuilder infoBuilder = new(partOfLoggingBlock ? FormattableString.Invariant($"Programs: {programCountStr.MakeSummaryString()}") : $"Programs ({side}): {programCountStr}".MakeSummaryString());

        foreach (KeyValuePair<int,EnvironmentName?> kvp in dicPrograms)
        {
            infoBuilder.Append(FormattableString.Invariant($" P{kvp.Key}: {kvp.Value!.Name},"));
        }

        // Drops the comma left after the last program entry.
        infoBuilder.Remove(infoBuilder.Length - 1, 1);

        logMessageAction(infoBuilder.ToString());
    }

    public static void LogFrequencyTranslationInfo(IVirtualHearingAid? vha, Side side, Action<string> logMessageAction, bool partOfLoggingBlock)
    {
        IFrequencyTranslationFeature? fl = vha?.GetComponent<IFrequencyTranslationFeature>();
        if (fl is null)
        {
            return;
        }

        // One entry per preset index; the summary below is "Enabled" when at least one preset has
        // lowering on.
        Dictionary<int, bool> dicFlEnabled = fl.FeaturePresets.ToDictionary(fp => fp.PresetIndex, fp => fp.IsFrequencyTranslationEnabled.Position);
        string flInUse = dicFlEnabled.Any(kvp => kvp.Value) ? "Enabled" : "Disabled";

        StringBuilder infoBuilder = new(partOfLoggingBlock ? FormattableString.Invariant($"Frequency Lowering: {flInUse.MakeSummaryString()}") : $"Frequency Lowering ({side}): {flInUse}".MakeSummaryString());

        foreach (KeyValuePair<int, bool> kvp in dicFlEnabled)
        {
            string enabled = kvp.Value ? "Enabled" : "Disabled";

            infoBuilder.Append(FormattableString.Invariant($" P{kvp.Key}: {enabled},"));
        }

        // Removes the trailing comma so the optional candidacy part can start with its own ", ".
        infoBuilder.Remove(infoBuilder.Length - 1, 1);

        // The aid cannot be null here because a null aid has already returned above.
        IAudiogram?    audiogram = vha!.GetComponent<IPatientInformationFeature>()?.GetAudiogramForSide(side);
        PatientAgeGroup? patientAgeGroup = vha.GetComponent<IPatientInformationFeature>()?.PatientAgeGroup;

        // Candidacy needs both the audiogram and the age group; if either is missing, the part is
        // left out.
        if (audiogram is not null && patientAgeGroup is not null)
        {
            FrequencyTranslationAudiogramCandidacy candidacy = audiogram.AirConductionThresholds.GetFrequencyTranslationAudiogramCandidacy(patientAgeGroup.Value);
            infoBuilder.Append(FormattableString.Invariant($", Candidacy: {candidacy}"));
        }

        logMessageAction(infoBuilder.ToString());
    }

    public static void LogExperienceInfo(IVirtualHearingAid? vha, Side side, Action<string> logMessageAction, bool partOfLoggingBlock)
    {
        IGainAcclimationFeature? gainAcclimationFeature = vha?.GetComponent<IGainAcclimationFeature>();

        if (gainAcclimationFeature is null)
        {
            return;
        }

        // A missing automatic sub-feature counts as not enabled.
        bool autoEnabled                    = gainAcclimationFeature.AutomaticGainAcclimation?.IsEnabled.Position ?? false;
        // When automatic acclimation is off, the name of the manual experience level is logged
        // instead.
        string experienceLevel = autoEnabled ? "Auto" : gainAcclimationFeature.ManualGainAcclimation!.ExperienceLevel.Position.Name;

        StringBuilder infoBuilder = new(partOfLoggingBlock ? FormattableString.Invariant($"Experience Level: {experienceLevel.MakeSummaryString()}") : $"Experience Level ({side}): {experienceLevel}".MakeSummaryString());

        // The automatic details are appended only in Auto mode, and the last detail has no
        // trailing comma.
        if (autoEnabled)
        {
            int     startingLevel       = gainAcclimationFeature.AutomaticGainAcclimation!.StartingLevel   .Position;
            AcclimationDuration duration = gainAcclimationFeature.AutomaticGainAcclimation! .Duration        .Position;
            int     percentComplete     = gainAcclimationFeature.AutomaticGainAcclimation!                 .PercentComplete;
            int     daysRemaining       = gainAcclimationFeature.AutomaticGainAcclimation!                 .DaysRemaining;

            infoBuilder.Append(FormattableString.Invariant($" Starting level: {startingLevel},"));
            infoBuilder.Append(FormattableString.Invariant($" Total duration: {duration},"));
            infoBuilder.Append(FormattableString.Invariant($" {percentComplete}% complete,"));
            infoBuilder.Append(FormattableString.Invariant($" {daysRemaining} days remaining"));
        }

        logMessageAction(infoBuilder.ToString());
    }

    public static void LogFbcInfo(IVirtualHearingAid? vha, Side side, Action<string> logMessageAction, bool partOfLoggingBlock)
    {
        IFeedbackCancellationFeature? fbc = vha?.GetComponent<IFeedbackCancellationFeature>();

        if(fbc is null)
        {
            return;
        }

        // The canceller's initialization state becomes the summary value of the FBC line.
        string fbcInitState = fbc.FeedbackCancellerInitializationState.ToString();
        StringBuilder infoBuilder = new(partOfLoggingBlock ? FormattableString.Invariant($"FBC: {fbcInitState.MakeSummaryString()}") : $"FBC ({side}): {fbcInitState}".MakeSummaryString());

        // Per preset the mode and the optional mid-frequency management setting are paired;
        // ToDictionary throws on a duplicate preset index.
        foreach (KeyValuePair<int, (FeedbackCancellationMode Mode, bool? MfmOn)> kvp in fbc.FeaturePresets.ToDictionary(fp => fp.PresetIndex, fp => (fp.FeedbackCancellationMode.Position, fp.MidFrequencyManagementEnabled?.Position)))
        {
            // A missing mid-frequency setting is shown as "Off".
            string mfmOn = kvp.Value.MfmOn.GetValueOrDefault() ? "On" : "Off";

            infoBuilder.Append(FormattableString.Invariant($" P{kvp.Key}: {kvp.Value.Mode} (MFM {mfmOn}),"));
        }
        

        IAcousticOptionsFeature? acousticOptions = vha?.GetComponent<IAcousticOptionsFeature>();

        IMeasuredRealEarDataFeature? rem = vha?.GetComponent<IMeasuredRealEarDataFeature>();
        IAcousticModelOptimizationSubFeature? amoSubFeature = rem?.AcousticModelOptimizationSubFeature;

        // With the sub-feature present, the comma after the last preset stays and separates the
        // AMO status from the entries.
        if (amoSubFeature is not null)
        {
            // Only a V1 feature can report vent correction and only a V2 feature can report
            // TALNOMEX-based modeling. Any other type counts as not in use.
            bool measuredVentCorrectionEnabled = amoSubFeature is IAcousticModelOptimizationV1SubFeature v1 && v1.IsMeasuredVentCorrectionEnabled;
            bool talnomexBasedAcousticModelingEnabled = amoSubFeature is IAcousticModelOptimizationV2SubFeature v2 && v2.IsTalnomexBasedAcousticModelingEnabled;

            if (measuredVentCorrectionEnabled || talnomexBasedAcousticModelingEnabled)
            {
                // If both flags were set, the V1 label wins, giving "AMO1.0".
                string amoVer = measuredVentCorrectionEnabled ? "AMO1.0" : "AMO2.0";
                infoBuilder.Append(FormattableString.Invariant($" {amoVer} in use"));
            }
            else
            {
                infoBuilder.Append(" AMO not in use");
            }
        }
        else
        {
            // Without the sub-feature nothing follows the presets, so their trailing comma is
            // dropped.
            infoBuilder.Remove(infoBuilder.Length - 1, 1);
        }

        logMessageAction(infoBuilder.ToString());
    }
}
