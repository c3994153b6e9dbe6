namespace PRINOZO.Common.EAModel.Inputs
{
    using System.Collections.Generic;

    /// <summary>
    /// Contains the inputs needed for the parameter calculations for the
    /// Three-Segment Revision 3.0 MECO configuration.
    /// </summary>
    public interface IModelInputMecoThreeSegment : IModelChangeNotifier
    {
        /// <summary>
        /// Presets are held as an ordered list, unlike the four-segment dictionary keyed by input
        /// source.
        /// </summary>
        IReadOnlyList<IModelInputMecoPresetThreeSegment> MecoPresets { get; }

        /// <summary>
        /// Per-entry offsets applied to the presets' output-limit thresholds; calibration
        /// corrections follow.
        /// </summary>
        IReadOnlyList<double> OCLThresholdOffset { get; }

        IReadOnlyList<double> CalInsertionGainCorrection { get; }

        IReadOnlyList<double> CalReceiverLinearity { get; }

        IReadOnlyList<double> CalManualCalGainAdjustment { get; }
    }
}
