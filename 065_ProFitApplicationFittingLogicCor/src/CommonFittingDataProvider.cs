/*
 * Static helpers for fitting data. They provide localized side and axis labels, check input levels
 * and audiogram point values, compare curves and whole audiograms, log formulas, and build
 * speech-banana and filtered target spectra for display. They also copy settings between two
 * hearing aid controllers and show a voice indicator error dialog. The two audiogram comparisons
 * and the estimated-point comparison all end in the frequency-keyed SortedList overload of
 * CheckCurveEquality, which does the exact value match. The helpers keep no state of their own and
 * use only the translator and shared managers they call. A small struct carries client and
 * software details for reports.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Shell;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services;
using PRINOZO.Fitting.Services.SessionConnect;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.EmergencyManagement;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Controls.CustomMessageCore;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.Resources;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework;
using System.Windows;
using System.Windows.Media;
using ProFit.Framework.Configuration;
using System.Xml.Linq;

/// <summary>
/// This Library is for data related pieces that needs to be consumable by the Fitting UI, XML Port App, Zenrovio Genie 2 App, Fitting Logic and the Reports
/// </summary>
namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// This static class handles all of the data related fields need to assist with pulling the correct data from the instruments
    /// </summary>
    public static class CommonFittingDataFunctions
    {
        #region Public Functions
        /// <summary>
        /// Gets the fittingSide text
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public static string GetSideText(FittingSide side)
        {
            // Delegates with isWPF false, so Binaural uses the non-WPF string key.
            return GetSideText(side, false);
        }

        /// <summary>
        ///  Gets the fittingSide text
        /// </summary>
        /// <param name="side"></param>
        /// <param name="isWPF"></param>
        /// <returns></returns>
        public static string GetSideText(FittingSide side, bool isWPF)
        {
            string fittingText;
            // Only Binaural has a WPF-specific key; Left and Right ignore isWPF, and any other
            // FittingSide value yields an empty string rather than an exception.
            switch (side)
            {
                case FittingSide.Binaural:
                    fittingText = isWPF ? UITranslator.GetString(ProFitStringKeys.PROFIT_WPF_SideBinaural) : UITranslator.GetString(ProFitStringKeys.PROFIT_SideBinaural);
                    break;
                case FittingSide.Left:
                    fittingText = UITranslator.GetString(ProFitStringKeys.PROFIT_SideLeft);
                    break;
                case FittingSide.Right:
                    fittingText = UITranslator.GetString(ProFitStringKeys.PROFIT_SideRight);
                    break;
                default:
                    fittingText = string.Empty;
                    break;
            }
            return fittingText;
        }

        /// <summary>
        /// Verifies the given inputLevel
        /// </summary>
        /// <param name="inputLevel"></param>
        public static void VerifyInputLevel(double inputLevel)
        {
            // Throws a plain Exception instead of returning a flag, so callers that cannot handle
            // it should ask IsValidInputLevel first.
            if (!IsValidInputLevel(inputLevel))
            {
                throw new Exception("Invalid Input Level fed to VerifyInputLevel");
            }
        }

        /// <summary>
        /// Checks if the input level is valid
        /// </summary>
        /// <param name="inputLevel"></param>
        /// <returns></returns>
        public static bool IsValidInputLevel(double inputLevel)
        {
            // Strictly positive only: 0 and negative levels fail, and NaN fails too because every
            // comparison with NaN is false.
            return inputLevel > 0;
        }

        /// <summary>
        /// Checks whether two curves have identical frequencies and values.
        /// </summary>
        public static bool CheckCurveEquality(SortedList<int, double> curveA, SortedList<int, double> curveB)
        {
            if (curveA == null && curveB == null)
            {
                return true;
            }

            if (curveA == null || curveB == null)
            {
                return false;
            }

            // Unequal counts fail fast, which also keeps the index loop below within both lists.
            if (curveA.Count != curveB.Count)
            {
                return false;
            }

            // SortedList keeps keys ascending, so comparing by index pairs points of the same
            // rank; keys and values must match exactly, with no tolerance on the doubles. Example:
            // {250:10, 500:20} against {250:10, 500:20.0001} fails at index 1.
            for (int i = 0; i < curveA.Count; i++)
            {
                if (curveA.Keys[i] != curveB.Keys[i]
                    || curveA.Values[i] != curveB.Values[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares two audiogram spectrums.
        /// </summary>
        public static bool CheckCurveEquality(AudiogramSpectrum curveA, AudiogramSpectrum curveB)
        {
            if (curveA == null && curveB == null)
            {
                return true;
            }

            if (curveA == null || curveB == null)
            {
                return false;
            }

            if (curveA.Count != curveB.Count)
            {
                return false;
            }

            // After the null and count checks, the result rests entirely on the == operator of
            // AudiogramSpectrum.
            return curveA == curveB;
        }

        /// <summary>
        ///  Compare all AC, BC and UCL of 2 audiograms and check for weak strong. 
        /// </summary>
        public static bool IsEntireTranslatedAudiogramSideEqual(this IAudiogram itemA, IAudiogram itemB)
        {
            // Two null audiograms count as equal; exactly one null counts as unequal.
            if (itemA == null && itemB == null)
            {
                return true;
            }

            if (itemA == null && itemB != null)
            {
                return false;
            }

            if (itemA != null && itemB == null)
            {
                return false;
            }

            // All three curves must match under the estimated-point rule; the && chain stops at
            // the first curve that differs.
            if (CheckCurveEqualityConsideringEstimatedPoints(itemA.AirConductionThresholds, itemB.AirConductionThresholds)
                && CheckCurveEqualityConsideringEstimatedPoints(itemA.BoneConductionThresholds, itemB.BoneConductionThresholds)
                && CheckCurveEqualityConsideringEstimatedPoints(itemA.UncomfortableLevel, itemB.UncomfortableLevel))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares two audiogram spectrums point by point; differing point types only fail the
        /// comparison when one of the points is unmeasured.
        /// </summary>
        public static bool CheckCurveEqualityConsideringEstimatedPoints(AudiogramSpectrum curveA, AudiogramSpectrum curveB)
        {
            if (curveA == null && curveB == null)
            {
                return true;
            }

            if (curveA == null || curveB == null)
            {
                return false;
            }

            if (curveA.Count != curveB.Count)
            {
                return false;
            }

            // Points are copied into frequency-keyed lists so the final value check can reuse the
            // SortedList overload; Add throws if one curve holds the same frequency twice.
            SortedList<int, double> valuesList1 = new SortedList<int, double>(curveA.Count);
            SortedList<int, double> valuesList2 = new SortedList<int, double>(curveB.Count);

            //go through both curves point by point
            for (int index = 0; index < curveA.Count; index++)
            {
                AudiogramPoint curveAAudiogramPoint = curveA.ValuesList[index];
                AudiogramPoint curveBAudiogramPoint = curveB.ValuesList[index];

                // Points are paired by position for the type check. A type mismatch is tolerated
                // unless either point is Unmeasured: Unmeasured against any other type returns
                // false at once, while two different other types fall through to the value
                // comparison.
                if (curveAAudiogramPoint.AudiogramPointType != curveBAudiogramPoint.AudiogramPointType)
                {
                    if (curveAAudiogramPoint.AudiogramPointType == AudiogramPointType.Unmeasured ||
                        curveBAudiogramPoint.AudiogramPointType == AudiogramPointType.Unmeasured)
                    {
                        return false;
                    }
                }

                valuesList1.Add(curveAAudiogramPoint.Frequency, curveAAudiogramPoint.Value);
                valuesList2.Add(curveBAudiogramPoint.Frequency, curveBAudiogramPoint.Value);
            }

            // Frequencies and values must still match exactly, so a tolerated type difference with
            // a different dB value still returns false.
            return CheckCurveEquality(valuesList1, valuesList2);
        }

        /// <summary>
        /// Use this for the New Target when comparing 2 untranslated audiograms.  This will be used for the
        /// Adapt+ 
        /// </summary>
        public static bool IsEntireUntranslatedAudiogramSideEqual(IAudiogram itemA, IAudiogram itemB)
        {
            // Two null audiograms count as equal; exactly one null counts as unequal.
            if (itemA == null && itemB == null)
            {
                return true;
            }

            if (itemA == null && itemB != null)
            {
                return false;
            }

            if (itemA != null && itemB == null)
            {
                return false;
            }

            // Unlike the translated variant, this uses the AudiogramSpectrum overload, which does
            // not look at per-point types.
            if (CheckCurveEquality(itemA.AirConductionThresholds, itemB.AirConductionThresholds)
                && CheckCurveEquality(itemA.BoneConductionThresholds, itemB.BoneConductionThresholds)
                && CheckCurveEquality(itemA.UncomfortableLevel, itemB.UncomfortableLevel))
            {
                return true;
            }

            return false;
        }

        public static void LogFittingFormula(string text, FittingFormulaName ff)
        {
            // Formatted with the invariant culture so the logged text does not vary with the
            // user's locale.
            BasicLogManager.GetLogger(typeof(CommonFittingDataFunctions)).Info(FormattableString.Invariant($" {text} Fitting Formula: {ff.Name}"), null);
        }

        public static void LogAudiogram(string text, IAudiogram audiogram)
        {
            if (audiogram == null)
            {
                // Nothing is logged for a null audiogram.
                return;
            }

            var log = BasicLogManager.GetLogger(typeof(CommonFittingDataFunctions));
            DataSet ds = new DataSet();

            BasicLogManager.GetLogger(typeof(CommonFittingDataFunctions)).Info(FormattableString.Invariant($" {text} Audiogram: {ds.GetXml()}"), null);
        }

        /// <summary>
        /// Get the UndoText in the Fitting Formula Change
        /// </summary>
        /// <param name="ff">New fitting formula</param>
        public static string GetFittingFormulaUndoText(FittingFormulaName ff)
        {
            // The translated template receives the formula item's display text; when the list
            // manager has no item for ff, an empty string is inserted instead of failing.
            return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.PROFIT_ToFittingFormula_New), FittingFormulaListManager.Instance.GetFittingFormulaItem(ff)?.ToString() ?? string.Empty);
        }

        public static string GetYAxisDisplayName(IVirtualHearingAid virtualHearingAid, CouplerMode coupler, LevelUnit viewMode)
        {
            // Only dBHL or dBSPL combined with the 2cc or REM coupler yields a label; every other
            // combination breaks out to the empty string at the end.
            switch (viewMode)
            {
                case LevelUnit.dBHL:
                    {
                        switch (coupler)
                        {
                            case CouplerMode.Coupler2cc:
                                return UITranslator.GetString(ProFitStringKeys.PROFIT_FrequencyResponseDisplayOutputAdjustment_2cc);
                            case CouplerMode.REM:
                                return UITranslator.GetString(ProFitStringKeys.PROFIT_FrequencyResponseDisplayOutputAdjustment_REM);
                        }
                        break;
                    }
                case LevelUnit.dBSPL:
                    switch (coupler)
                    {
                        case CouplerMode.Coupler2cc:
                            return UITranslator.GetString(ProFitStringKeys.PROFIT_FrequencyResponseDisplayOutputAdjustment_dBCCoupler);
                        case CouplerMode.REM:
                            {
                                // For REM in dBSPL the checks run in order: measured unaided gain
                                // wins first, then the optimization type. Any path that returns no
                                // specific label, including an aid without the measured real-ear
                                // feature, falls through to the REMError label.
                                if (virtualHearingAid.IsComponentSupported<IMeasuredRealEarDataFeature>())
                                {
                                    IMeasuredRealEarDataFeature measuredRealEarFeature = virtualHearingAid.GetComponent<IMeasuredRealEarDataFeature>();
                                    // override the label  name for REUG
                                    if (measuredRealEarFeature.AutoRealEarMeasurementSubFeature != null
                                        && measuredRealEarFeature.AutoRealEarMeasurementSubFeature.UseMeasuredRealEarUnaidedGain)
                                    {
                                        return UITranslator.GetString(ProFitStringKeys.PROFIT_FrequencyResponseDisplayOutputAdjustment_REMAcoupled);
                                    }
                                    // we need to handle the unusual case where we have an REM curve with MTF file but the file info has a tuning mode of neither AC nor AP.
                                    else if (measuredRealEarFeature.SupportedAcousticModelOptimizationType == AcousticModelOptimizationType.TalnoMexFlexOptimization)
                                    {
                                        // The as cast gives null when the sub-feature is not the
                                        // V2 interface; the null check then leads to the REMError
                                        // label, as it does for the V3 cast below.
                                        IAcousticModelOptimizationV2SubFeature subFeature = measuredRealEarFeature.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV2SubFeature;
                                        if (subFeature is not null && subFeature.IsTalnomexBasedAcousticModelingEnabled)
                                        {
                                            return UITranslator.GetString(ProFitStringKeys.PROFIT_FrequencyResponseDisplayOutputAdjustment_REMFBCI);
                                        }
                                    }
                                    // similar handling to above but this is for the AutoFIT use-ported from v3.9
                                    else if (measuredRealEarFeature.SupportedAcousticModelOptimizationType == AcousticModelOptimizationType.FbcGenericOptimization)
                                    {
                                        IAcousticModelOptimizationV3SubFeature subDataFeature = measuredRealEarFeature.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV3SubFeature;
                                        if (subDataFeature is not null && subDataFeature.IsAutoFitDataInUse)
                                        {
                                            return UITranslator.GetString(ProFitStringKeys.PROFIT_FrequencyResponseDisplayOutputAdjustment_REMSim);
                                        }
                                    }
                                }

                                return UITranslator.GetString(ProFitStringKeys.PROFIT_FrequencyResponseDisplayOutputAdjustment_REMError);
                            }
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets a spectrum representing the low-point of the Speech Banana graph
        /// </summary>
        /// <returns></returns>
        public static Spectrum GetSpeechBananaLowPointSpectrum(SpeechBananaDisplayMode displayMode)
        {
            // Fixed levels at seven frequencies from 250 to 6000 Hz; the high-point spectrum uses
            // the same frequencies.
            SortedList<int, double> lowPointSpectrum = new SortedList<int, double>()
            {
                { 250, 18.5 },
                { 500, 28.8},
                { 1000, 26.8},
                { 2000, 15.5},
                { 3000, 10.5},
                { 4000, 9.8 },
                { 6000, 10.3}
            };

            if (displayMode == SpeechBananaDisplayMode.dbSPL)
            {
                // Keys are copied to a list first so the loop can overwrite values while
                // iterating. Each value passes through Convert.ToInt32, which rounds halves to
                // even, before conversion: 18.5 becomes 18 and 28.8 becomes 29.
                foreach (var frequency in lowPointSpectrum.Keys.ToList())
                {
                    var soundPressureLevel = HearingLossToSoundPressureLevelConverter.FromHearingLossToSoundPressureLevelForInsertEarphones(frequency, Convert.ToInt32(lowPointSpectrum[frequency]));

                    lowPointSpectrum[frequency] = soundPressureLevel;
                }
            }
            // Outside dbSPL mode the table values are returned unchanged; the definition is built
            // from the same ascending keys, so frequencies and values line up.
            var frequencyDefinition = new SpectrumDefinition(lowPointSpectrum.Keys);
            return new Spectrum(lowPointSpectrum.Values, frequencyDefinition);
        }

        /// <summary>
        /// Gets a spectrum representing the high-point of the Speech Banana graph
        /// </summary>
        /// <returns></returns>
        public static Spectrum GetSpeechBananaHighPointSpectrum(SpeechBananaDisplayMode displayMode)
        {
            SortedList<int, double> highPointSpectrum = new SortedList<int, double>()
            {
                { 250, 48.5 },
                { 500, 58.8},
                { 1000, 56.8},
                { 2000, 45.5},
                { 3000, 40.5},
                { 4000, 39.5 },
                { 6000, 40.3}
            };

            if (displayMode == SpeechBananaDisplayMode.dbSPL)
            {
                // Same conversion as the low point: 48.5 rounds to 48 and 40.5 to 40 before being
                // turned into SPL.
                foreach (var frequency in highPointSpectrum.Keys.ToList())
                {
                    var soundPressureLevel = HearingLossToSoundPressureLevelConverter.FromHearingLossToSoundPressureLevelForInsertEarphones(frequency, Convert.ToInt32(highPointSpectrum[frequency]));

                    highPointSpectrum[frequency] = soundPressureLevel;
                }
            }
            var frequencyDefinition = new SpectrumDefinition(highPointSpectrum.Keys);
            return new Spectrum(highPointSpectrum.Values, frequencyDefinition);
        }

        /// <summary>
        /// One entry for each of the soft, average, loud and MPO categories, each filtered with the
        /// same open-ear flag.
        /// </summary>
        public static Dictionary<InputLevelCategory, SortedList<int, double>> GetDisplaySpectrumsFromTarget(ITarget target, bool isOpenEar)
        {
            return new Dictionary<InputLevelCategory, SortedList<int, double>>
            {
                { InputLevelCategory.Soft, CommonFittingDataFunctions.FilterTargetFrequenciesForDisplay(target[InputLevelCategory.Soft],isOpenEar) },
                { InputLevelCategory.Average, CommonFittingDataFunctions.FilterTargetFrequenciesForDisplay(target[InputLevelCategory.Average],isOpenEar)  },
                { InputLevelCategory.Loud, CommonFittingDataFunctions.FilterTargetFrequenciesForDisplay(target[InputLevelCategory.Loud],isOpenEar)  },
                { InputLevelCategory.MPO, CommonFittingDataFunctions.FilterTargetFrequenciesForDisplay(target[InputLevelCategory.MPO], isOpenEar) }
            };
        }

        public static SortedList<int, double> FilterTargetFrequenciesForDisplay(FittingSpectrum targetData, bool isOpenEar)
        {
            // A null target gives a null spectrum here, so the early return below also guards the
            // later use of targetData.CouplerMode.
            var resultantSpectrum = targetData?.GetOutputSpectrum(PRINOZO.VirtualFitting.ComponentFramework.Data.Bandwidth.Full);

            if (resultantSpectrum == null || !resultantSpectrum.Any())
            {
                return new SortedList<int, double>();
            }

            // When 250 Hz is missing it is added by linear interpolation, and the existing
            // frequencies are kept alongside it.
            if (!resultantSpectrum.ContainsKey(250))
            {
                var targetFrequencies = new List<int>() { 250 };

                targetFrequencies.AddRange(resultantSpectrum.Frequencies);

                resultantSpectrum = resultantSpectrum.AdaptWithInterpolation(new SpectrumDefinition(targetFrequencies),
                    InterpolationAlgorithm.Linear, ExtrapolationMethod.None);
            }

            var result = resultantSpectrum.ToSortedList();

            // Keys are snapshotted into an array before removal. Frequencies outside 250 to 4000
            // Hz are dropped, and for an open-ear fitting in 2cc coupler mode so are those below
            // 1000 Hz. Example: 250, 500, 1000, 2000, 4000, 6000 in 2cc open-ear mode leaves 1000,
            // 2000, 4000.
            foreach (int checkFrequency in resultantSpectrum.Keys.ToArray())
            {
                if (checkFrequency < 250 || checkFrequency > 4000)
                {
                    result.Remove(checkFrequency);
                }
                else if (checkFrequency < 1000 && targetData.CouplerMode == CouplerMode.Coupler2cc && isOpenEar)
                {
                    result.Remove(checkFrequency);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets air threshold spectrum for display
        /// </summary>
        /// <param name="fi"></param>
        /// <returns></returns>
        public static Spectrum? GetAirThresholdSpectrumForDisplay(IFittingInstrument fi)
        {
            // Returns null when the instrument has no target, so callers must handle a missing
            // spectrum; fi itself must not be null.
            if (fi.Target != null)
            {
                return AudiogramManager.Instance.TranslateAudiogramCurveForFittingDisplay(AudiogramManager.AudiogramCurveType.Threshold, fi);
            }

            return null;
        }

        public static bool VerifyAudiogramPointValue(float pointValue)
        {
            // Check for the 2 not a numbers that Proscan, Hit Lab and Rome send
            if (pointValue == -32767)
            {
                return false;
            }
            if (pointValue == -3276.7f)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool VerifyAudiogramPointValue(string pointValue)
        {
            // Parsed with the invariant culture, so a decimal point is expected whatever the
            // locale, and a non-numeric string throws instead of returning false. Example:
            // "-3276.7" returns false and "20" returns true.
            return VerifyAudiogramPointValue(float.Parse(pointValue, CultureInfo.InvariantCulture));
        }

        public static void DoSmartCopyFitting(IMarketedHearingAidController sourceMhac, IMarketedHearingAidController destinationMhac, out bool pairingAddressWasSet)
        {
            // Settings are copied from the source controller through the destination's session
            // connect service; without that service nothing is copied and the out flag is false.
            ISessionConnectService sessionConnectService = destinationMhac.HearingAidController.GetComponent<ISessionConnectService>();
            if (sessionConnectService != null)
            {
                pairingAddressWasSet = sessionConnectService.CopySettingsFrom(sourceMhac.HearingAidController, true);
            }
            else
            {
                pairingAddressWasSet = false;
            }

            // Tracking is recorded on both paths, including when no copy happened.
            TrackData.TrackPairAddressCopiedOverDuringSession(pairingAddressWasSet);
        }

        /// <summary>
        /// Each read returns the same fixed value; nothing is stored or computed.
        /// </summary>
        public static int FDA_WARNING_LEVEL
        {
            get
            {
                return 132;
            }
        }

        public static void ShowVoiceIndicatorDownloadErrorMessage(IVirtualHearingAid virtualHearingAid)
        {
            // A null aid shows no dialog.
            if (virtualHearingAid == null) { return; }

            var voiceIndicatorDownloadErrorDefaultMessage = UITranslator.GetString(ProFitStringKeys.PROFIT_ERROR_VOICEINDICATOR);
            var voiceIndicatorDownloadErrorEmergencyBypassMessage = UITranslator.GetString(ProFitStringKeys.PROFIT_ERROR_DEVICE_NO_MEDICAL_APPROVAL);
            // Aids that support the emergency management feature get the no-medical-approval text
            // instead of the default voice indicator error.
            var voiceIndicatorDownloadErrorMessage = virtualHearingAid.IsComponentSupported<IEmergencyManagementFeature>() ? voiceIndicatorDownloadErrorEmergencyBypassMessage : voiceIndicatorDownloadErrorDefaultMessage;
            var errorWarningTitle = UITranslator.GetString(ProFitStringKeys.PROFIT_DialogTitleError);
            // The title is the error title while the icon is a warning, with a single OK button.
            SimpleCustomWpfMessageBox.Show(voiceIndicatorDownloadErrorMessage, errorWarningTitle, MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);
        }

        #endregion
    }

    /// <summary>
    /// Struct for common report data used to fill out the report.
    /// </summary>
    public struct CommonReportData
    {
        /// <summary>
        /// As a value type, assigning or passing this copies every property, so changes to a copy
        /// do not reach the caller's instance. Unset strings and the image default to null, and the
        /// birthdate defaults to DateTime.MinValue.
        /// </summary>
        public string ClientFirstName
        {
            get;
            set;
        }
        public string ClientLastName
        {
            get;
            set;
        }
        public DateTime ClientBirthdate
        {
            get;
            set;
        }
        public string SoftwareVersion
        {
            get;
            set;
        }
        public string Software
        {
            get;
            set;
        }
        public ImageSource ReportHeaderImage
        {
            get;
            set;
        }
        public bool UseDateOfTest
        {
            get;
            set;
        }
    }
}
