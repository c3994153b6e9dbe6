using System.Globalization;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Components;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the acoustic options and feedback canceller screens (096) record: the acoustic options changed on a
    /// side, the feedback canceller screen's auto gain button and the acoustic model optimization (AMOv2), each under
    /// the feature and keys the constants name.
    /// </summary>
    public static partial class TrackData
    {
        /// <summary>
        /// The AMOv2 modeling state before and after an optimization.
        /// </summary>
        public class AcousticModelOptimizationV2TrackingData
        {
            public int VersionIndexBefore { get; set; }

            public int VersionIndexAfter { get; set; }

            public FittingSide EnabledSideBefore { get; set; }

            public FittingSide EnabledSideAfter { get; set; }

            public IReadOnlyPair<int> ModelingIndexBefore { get; set; }

            public IReadOnlyPair<int> ModelingIndexAfter { get; set; }
        }

        /// <summary>
        /// Each option is logged under its key; an option with no unit (no adjustment on that side) logs empty.
        /// </summary>
        public static void TrackAcousticOptionsChanged(AcousticOptionsAndRecommendationsData data, string side)
        {
            Track(DataTrackingConstants.FEATURE__ACOUSTIC_OPTIONS,
                ("Side", side),
                (DataTrackingConstants.KEY__ACOUSTICOPTIONS_MATRIX, data?.ReceiverMatrix?.ToString()),
                (DataTrackingConstants.KEY__ACOUSTICOPTIONS_RECEIVERTYPE, data?.ReceiverType?.ToString()),
                (DataTrackingConstants.KEY__ACOUSTICOPTIONS_CONNECTOR, data?.Connector?.ToString()),
                (DataTrackingConstants.KEY__ACOUSTICOPTIONS_TUBESIZE, data?.TubeSize?.ToString()),
                (DataTrackingConstants.KEY__ACOUSTICOPTIONS_EARPIECE_TYPE, data?.EarpieceType?.ToString()),
                (DataTrackingConstants.KEY__ACOUSTICOPTIONS_EARBUD, data?.Earbud?.ToString()),
                (DataTrackingConstants.KEY__ACOUSTICOPTIONS_VENT, data?.Vent?.ToString()));
        }

        public static void TrackFBCScreen(FBCScreenData data)
        {
            Track(DataTrackingConstants.FEATURE__FBC_SCREEN,
                (DataTrackingConstants.KEY__FBC_SCREEN_AUTO_GAIN_ADJUST_ENABLED, (data?.AutoGainButtonEnabled ?? false).ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__FBC_SCREEN_AUTO_GAIN_ADJUST_CLICKED, (data?.AutoGainButtonClicked ?? false).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The modeling indices are logged per side as "Left/Right"; changed is true when either side's index moved.
        /// </summary>
        public static void TrackAmo2(AcousticModelOptimizationV2TrackingData data)
        {
            static string FormatPair(IReadOnlyPair<int> pair) =>
                pair == null ? null : string.Format(CultureInfo.InvariantCulture, "{0}/{1}", pair.Left, pair.Right);

            bool changed = data.ModelingIndexBefore != null && data.ModelingIndexAfter != null &&
                           (data.ModelingIndexBefore.Left != data.ModelingIndexAfter.Left || data.ModelingIndexBefore.Right != data.ModelingIndexAfter.Right);

            Track(DataTrackingConstants.FEATURE__FBC_AMO_V2_PARAMETERS,
                (DataTrackingConstants.KEY__FBC_AMO_V2_VERSION_INDEX_BEFORE, data.VersionIndexBefore.ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__FBC_AMO_V2_VERSION_INDEX_AFTER, data.VersionIndexAfter.ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__FBC_AMO_V2_ENABLED_SIDE_BEFORE, data.EnabledSideBefore.ToString()),
                (DataTrackingConstants.KEY__FBC_AMO_V2_ENABLED_SIDE_AFTER, data.EnabledSideAfter.ToString()),
                (DataTrackingConstants.KEY__FBC_AMO_V2_MODELING_INDEX_BEFORE, FormatPair(data.ModelingIndexBefore)),
                (DataTrackingConstants.KEY__FBC_AMO_V2_MODELING_INDEX_AFTER, FormatPair(data.ModelingIndexAfter)),
                (DataTrackingConstants.KEY__FBC_AMO_V2_MODELING_INDEX_CHANGED, changed.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
