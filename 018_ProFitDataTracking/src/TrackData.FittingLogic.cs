/*
 * Each method flattens one fitting-logic record into text and passes it to Track: left and right
 * values become separate keys, lists are joined with commas, curves become frequency and level
 * pairs, and patient details become a hash. Null parts of a record are passed on as null values
 * instead of dropping the key, while a null list of targets or a null measurement means no event
 * for that side. The private helpers JoinValues and FormatCurve are shared by the parameter,
 * target and measurement methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Components;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the fitting logic (065) records: the fitting session's start and end data, the target curves, the
    /// patient hash, the frequency translation, the feedback canceller parameters, the tinnitus band levels, the auto
    /// real-ear measurement data and the pair address copied over in a session connect, each under the feature and
    /// keys the constants name.
    /// </summary>
    public static partial class TrackData
    {
        /// <summary>
        /// The feedback canceller's state before and after an initialization, with each aid's diagnostic data and
        /// memory environments, per side.
        /// </summary>
        public class FBCInitializationParameterData
        {
            public string Side { get; set; }

            public IReadOnlyPair<string> InitializedStateBefore { get; set; }

            public IReadOnlyPair<string> InitializedStateAfter { get; set; }

            public IReadOnlyPair<string> InstrumentSerializedData { get; set; }

            /// <summary>
            /// This holds one list of environment texts per side, and TrackFBCParameterData joins
            /// each list with commas.
            /// </summary>
            public IReadOnlyPair<IReadOnlyList<string>> MemoryEnvironments { get; set; }
        }

        /// <summary>
        /// Every pair is read with ?., so a null pair records null for both sides, but a null data
        /// argument throws at data.Side. A side's environments "Quiet" and "Noise" are recorded as
        /// "Quiet,Noise".
        /// </summary>
        public static void TrackFBCParameterData(FBCInitializationParameterData data)
        {
            Track(DataTrackingConstants.FEATURE__FBC_PARAMETERS,
                (DataTrackingConstants.KEY__FBC_INITIALIZED_FOR_SIDE, data.Side),
                (DataTrackingConstants.KEY__FBC_INITIALIZED_STATE_LEFT_BEFORE, data.InitializedStateBefore?.Left),
                (DataTrackingConstants.KEY__FBC_INITIALIZED_STATE_RIGHT_BEFORE, data.InitializedStateBefore?.Right),
                (DataTrackingConstants.KEY__FBC_INITIALIZED_STATE_LEFT_AFTER, data.InitializedStateAfter?.Left),
                (DataTrackingConstants.KEY__FBC_INITIALIZED_STATE_RIGHT_AFTER, data.InitializedStateAfter?.Right),
                (DataTrackingConstants.KEY__FBC_LEFT_PARAMETER_XML, data.InstrumentSerializedData?.Left),
                (DataTrackingConstants.KEY__FBC_RIGHT_PARAMETER_XML, data.InstrumentSerializedData?.Right),
                (DataTrackingConstants.KEY__FBC_MEMORY_ENVIRONMENTS_LEFT, JoinValues(data.MemoryEnvironments?.Left)),
                (DataTrackingConstants.KEY__FBC_MEMORY_ENVIRONMENTS_RIGHT, JoinValues(data.MemoryEnvironments?.Right)));
        }

        /// <summary>
        /// This method and the next share the frequency translation feature and differ only in
        /// their key, so that feature carries either the auto-enabled flag or the eligibility text.
        /// </summary>
        public static void TrackFrequencyTranslationAutoEnabled(bool enabled)
        {
            Track(DataTrackingConstants.FEATURE__FREQUENCY_TRANSLATION,
                (DataTrackingConstants.KEY__FREQUENCY_TRANSLATION_AUTO_ENABLED, enabled.ToString(CultureInfo.InvariantCulture)));
        }

        public static void TrackFrequencyTranslationEligible(string eligibility)
        {
            Track(DataTrackingConstants.FEATURE__FREQUENCY_TRANSLATION,
                (DataTrackingConstants.KEY__FREQUENCY_TRANSLATION_ELIGIBLE, eligibility));
        }

        public static void TrackPairAddressCopiedOverDuringSession(bool pairingAddressWasSet)
        {
            Track(DataTrackingConstants.FEATURE__PAIRADDRESS_SET_DURING_SESSION_CONNECT,
                (DataTrackingConstants.KEY__PAIRADDRESS_SET_DURING_SESSION_CONNECT, pairingAddressWasSet.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Records a one-way hash of the patient's name and birth date, so sessions of one patient can be told apart
        /// without recording who the patient is.
        /// </summary>
        public static void TrackPatientHash(string firstName, string lastName, string birthDate)
        {
            // The fields are joined with "|" before hashing, so "ab","c" and "a","bc" give
            // different inputs; string.Join treats a null field as empty. The input is not trimmed
            // or case-folded, so the same patient typed with other casing or spacing gives another
            // hash.
            var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("|", firstName, lastName, birthDate)));
            // Convert.ToHexString gives 64 upper-case hex digits for the 32 hash bytes, and the
            // same three inputs always give the same text.
            Track(DataTrackingConstants.FEATURE__PATIENTHASH,
                (DataTrackingConstants.KEY__PATIENTHASH, Convert.ToHexString(bytes)));
        }

        public static void TrackFittingData(FittingData data)
        {
            // IsStartData picks the start or end feature, so both ends of a session are recorded
            // with the same keys and can be compared key by key. A null left or right hearing aid
            // record gives null for all seven of that side's keys instead of throwing.
            Track(data.IsStartData ? DataTrackingConstants.FEATURE__FITTING_SESSION_START : DataTrackingConstants.FEATURE__FITTING_SESSION_END,
                (DataTrackingConstants.KEY__FITTING_DATA_ID, data.ID.ToString()),
                (DataTrackingConstants.KEY__FITTING_DATA_SESSION_TYPE, data.FittingSessionType.ToString()),
                (DataTrackingConstants.KEY__FITTING_DATA_PEDIATRIC_GROUP, data.PediatricGroup),
                (DataTrackingConstants.KEY__FITTING_DATA_FITTING_INSTRUMENT_SOURCE, data.FittingInstrumentSource),
                (DataTrackingConstants.KEY__FITTING_DATA_PROGRAMMER_NAME, data.SessionProgrammerInEnglish),
                (DataTrackingConstants.KEY__FITTING_DATA_PROGRAMMER_FIRMWARE, data.ProgrammerFirmware),
                (DataTrackingConstants.KEY__FITTING_DATA_SESSION_NOTES, data.SessionNotes),
                (DataTrackingConstants.KEY__FITTING_DATA_LEFT_INSTRUMENT, data.LeftHearingAidData?.HearingAidSerialization),
                (DataTrackingConstants.KEY__FITTING_DATA_LEFT_DATA_LOG, data.LeftHearingAidData?.DataLog),
                (DataTrackingConstants.KEY__FITTING_DATA_LEFT_SERIAL_NUMBER, data.LeftHearingAidData?.SerialNumber),
                (DataTrackingConstants.KEY__FITTING_DATA_LEFT_PRODUCT_PROFILE, data.LeftHearingAidData?.ProductProfile),
                (DataTrackingConstants.KEY__FITTING_DATA_LEFT_TIER, data.LeftHearingAidData?.Tier),
                (DataTrackingConstants.KEY__FITTING_DATA_LEFT_PAIRED_ACCESSORIES, data.LeftHearingAidData?.PairedAccessories),
                (DataTrackingConstants.KEY__FITTING_DATA_LEFT_FIRMWARE_VERSION, data.LeftHearingAidData?.FirmwareVersion),
                (DataTrackingConstants.KEY__FITTING_DATA_RIGHT_INSTRUMENT, data.RightHearingAidData?.HearingAidSerialization),
                (DataTrackingConstants.KEY__FITTING_DATA_RIGHT_DATA_LOG, data.RightHearingAidData?.DataLog),
                (DataTrackingConstants.KEY__FITTING_DATA_RIGHT_SERIAL_NUMBER, data.RightHearingAidData?.SerialNumber),
                (DataTrackingConstants.KEY__FITTING_DATA_RIGHT_PRODUCT_PROFILE, data.RightHearingAidData?.ProductProfile),
                (DataTrackingConstants.KEY__FITTING_DATA_RIGHT_TIER, data.RightHearingAidData?.Tier),
                (DataTrackingConstants.KEY__FITTING_DATA_RIGHT_PAIRED_ACCESSORIES, data.RightHearingAidData?.PairedAccessories),
                (DataTrackingConstants.KEY__FITTING_DATA_RIGHT_FIRMWARE_VERSION, data.RightHearingAidData?.FirmwareVersion));
        }

        /// <summary>
        /// Records each enabled preset's target curves of both sides under the given feature (start or end of a
        /// session); one entry a side and preset.
        /// </summary>
        public static void TrackTargets(List<TargetsData> left, List<TargetsData> right, string featureKey)
        {
            // Left is always handled before right, and the tuple array lets one loop body serve
            // both sides with the side's name as a value.
            foreach (var (side, targets) in new[] { ("Left", left), ("Right", right) })
            {
                // A null list counts as empty, so that side records nothing instead of throwing.
                foreach (var target in targets ?? new List<TargetsData>())
                {
                    // With three presets on the left and two on the right this records five
                    // events, each with its memory index as invariant text and four formatted
                    // curves.
                    Track(featureKey,
                        ("Side", side),
                        ("Memory Index", target.MemoryIndex.ToString(CultureInfo.InvariantCulture)),
                        (DataTrackingConstants.KEY__TARGET_CURVES_SOFT, FormatCurve(target.SoftCurve)),
                        (DataTrackingConstants.KEY__TARGET_CURVES_MID, FormatCurve(target.MidCurve)),
                        (DataTrackingConstants.KEY__TARGET_CURVES_LOUD, FormatCurve(target.LoudCurve)),
                        (DataTrackingConstants.KEY__TARGET_CURVES_MAX, FormatCurve(target.MaxCurve)));
                }
            }
        }

        public static void TrackAutoRealEarMeasurementData(AutoRealEarMeasurementData? left, AutoRealEarMeasurementData? right)
        {
            foreach (var (side, data) in new[] { ("Left", left), ("Right", right) })
            {
                // The type pattern skips a null side and also gives a non-null variable, so a
                // missing side records no event while the other side still does.
                if (data is not AutoRealEarMeasurementData measurement)
                {
                    continue;
                }

                // Each of the ten curves goes through FormatCurve, so a null curve is recorded as
                // null and an empty one as an empty string.
                Track(DataTrackingConstants.FEATURE__REM_MEASUREMENT_DATA,
                    ("Side", side),
                    (DataTrackingConstants.KEY__REM_AVERAGE_REAL_EAR_UNAIDED_GAIN, FormatCurve(measurement.AverageRealEarUnaidedGain)),
                    (DataTrackingConstants.KEY__REM_RAW_REAL_EAR_UNAIDED_GAIN, FormatCurve(measurement.RawRealEarUnaidedGain)),
                    (DataTrackingConstants.KEY__REM_MEASURED_REAL_EAR_UNAIDED_GAIN, FormatCurve(measurement.MeasuredRealEarUnaidedGain)),
                    (DataTrackingConstants.KEY__REM_MEASURED_MODEL_ERROR, FormatCurve(measurement.MeasuredModelError)),
                    (DataTrackingConstants.KEY__REM_MODERATE_TARGET_PRE_MEASURED_REAL_EAR_UNAIDED_GAIN, FormatCurve(measurement.ModerateTargetPreMeasuredRealEarUnaidedGain)),
                    (DataTrackingConstants.KEY__REM_MODERATE_TARGET_POST_MEASURED_REAL_EAR_UNAIDED_GAIN, FormatCurve(measurement.ModerateTargetPostMeasuredRealEarUnaidedGain)),
                    (DataTrackingConstants.KEY__REM_MODERATE_TARGET_POST_REAL_EAR_AIDED_RESPONSE, FormatCurve(measurement.ModerateTargetPostRealEarAidedResponse)),
                    (DataTrackingConstants.KEY__REM_MODERATE_PRE_ADJUSTMENT_REAL_EAR_AIDED_RESPONSE, FormatCurve(measurement.ModeratePreAdjustmentRealEarAidedResponse)),
                    (DataTrackingConstants.KEY__REM_MODERATE_POST_ADJUSTMENT_REAL_EAR_AIDED_RESPONSE, FormatCurve(measurement.ModeratePostAdjustmentRealEarAidedResponse)),
                    (DataTrackingConstants.KEY__REM_MODERATE_MANUAL_ADJUST_VALIDATION_RESPONSE, FormatCurve(measurement.ModerateManualAdjustValidationResponse)));
            }
        }

        /// <summary>
        /// Null input gives null output, while an empty sequence gives an empty string, so a
        /// missing list and an empty one stay distinct in the record.
        /// </summary>
        private static string JoinValues(IEnumerable<string> values)
        {
            return values == null ? null : string.Join(",", values);
        }

        /// <summary>
        /// A curve as "frequency:level" pairs in frequency order.
        /// </summary>
        private static string FormatCurve(SortedList<int, double> curve)
        {
            // SortedList enumerates by key, so frequencies come out ascending; levels keep at most
            // two decimals and drop trailing zeros, so {500: 20, 250: 12.5} becomes
            // "250:12.5,500:20". Invariant formatting keeps the decimal point a dot in every
            // culture, which matters because commas separate the pairs.
            return JoinValues(curve?.Select(p => FormattableString.Invariant($"{p.Key}:{p.Value:0.##}")));
        }
    }
}
