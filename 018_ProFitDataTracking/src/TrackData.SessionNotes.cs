using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the fitting logic's auto fit (065 AutoFit/) records: the operation that ran with its anomaly flags,
    /// the curves it wrote and the receiver sensitivities, and the clearing of its measurement, each under the feature
    /// and keys the constants name.
    /// </summary>
    public static partial class TrackData
    {
        /// <summary>
        /// The side an auto fit measurement is cleared on, and the sides that had an auto fit before.
        /// </summary>
        public class AutoFitClearTrackingData
        {
            public FittingSide EnabledSide { get; set; }

            public FittingSide ClearOnSide { get; set; }
        }

        /// <summary>
        /// The curves an auto fit wrote to one side's real-ear data.
        /// </summary>
        public class AutoFitCurvesData
        {
            public Spectrum RealEarCouplerDifferenceInsert { get; set; }

            public Spectrum ResidualCavityCorrection { get; set; }

            public Spectrum VentInCorrection { get; set; }

            public Spectrum VentOutCorrection { get; set; }
        }

        /// <summary>
        /// An auto fit operation that ran: its side and kind, the sides its anomaly checks flagged, the curves per side
        /// and the receiver sensitivity per side.
        /// </summary>
        public class AutoFitOperationTrackingData
        {
            public FittingSide OperationSide { get; set; }

            public string OperationString { get; set; }

            public FittingSide WearDetectionFlaggedSide { get; set; }

            public FittingSide LeakDetectionFlaggedSide { get; set; }

            public FittingSide UnreliableMeasurementFlaggedSide { get; set; }

            public IReadOnlyPair<AutoFitCurvesData> CurvesData { get; set; }

            public IReadOnlyPair<Spectrum> ReceiverSensitivity { get; set; }
        }

        public static void TrackAutoFitClearMeasurement(AutoFitClearTrackingData data)
        {
            Track(DataTrackingConstants.FEATURE__AUTOFIT_CLEAR,
                (DataTrackingConstants.KEY__AUTOFIT_CLEAR_ON_SIDE, data.ClearOnSide.ToString()),
                (DataTrackingConstants.KEY__AUTOFIT_CLEAR_ENABLED_SIDE, data.EnabledSide.ToString()),
                (DataTrackingConstants.KEY__AUTOFIT_CLEAR_ALL_SIDES_CLEARED, (data.EnabledSide.Intersect(data.ClearOnSide) == data.EnabledSide).ToString(CultureInfo.InvariantCulture)));
        }

        public static void TrackAutoFitOperationData(AutoFitOperationTrackingData data)
        {
            Track(DataTrackingConstants.FEATURE__AUTOFIT_OPERATION,
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_SIDE, data.OperationSide.ToString()),
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_SELECTION, data.OperationString),
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_WEAR_DETECTION_FLAGGED, data.WearDetectionFlaggedSide.ToString()),
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_LEAK_DETECTION_FLAGGED, data.LeakDetectionFlaggedSide.ToString()),
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_UNRELIABLE_MEASUREMENT_FLAGGED, data.UnreliableMeasurementFlaggedSide.ToString()),
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_WEAR_MATCHES_LEAK, (data.WearDetectionFlaggedSide == data.LeakDetectionFlaggedSide).ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_RECD_INSERT, AutoFitSpectraPerSide(data.CurvesData, curves => curves?.RealEarCouplerDifferenceInsert)),
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_RESIDUAL_CAVITY_CORRECTION, AutoFitSpectraPerSide(data.CurvesData, curves => curves?.ResidualCavityCorrection)),
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_VENT_IN_CORRECTION, AutoFitSpectraPerSide(data.CurvesData, curves => curves?.VentInCorrection)),
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_VENT_OUT_CORRECTION, AutoFitSpectraPerSide(data.CurvesData, curves => curves?.VentOutCorrection)),
                (DataTrackingConstants.KEY__AUTOFIT_OPERATION_RECEIVER_SENSITIVITY, AutoFitSpectraPerSide(data.ReceiverSensitivity, sensitivity => sensitivity)));
        }

        /// <summary>
        /// One value a side, e.g. "Left: [1, 2]; Right: [3, 4]"; a side without a value is left out.
        /// </summary>
        private static string AutoFitSpectraPerSide<T>(IReadOnlyPair<T> pair, Func<T, Spectrum> value)
        {
            var parts = new List<string>();
            pair?.ForEachSide((item, side) =>
            {
                if (value(item) is { } spectrum)
                {
                    parts.Add($"{side}: {spectrum}");
                }
            });
            return string.Join("; ", parts);
        }
    }
}
