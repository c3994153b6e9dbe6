/*
 * Declares one three-segment preset's inputs as sequences of doubles: thresholds, the gains at
 * them, ratios and an OCL threshold, with change notification inherited from IModelChangeNotifier.
 */
namespace PRINOZO.Common.EAModel.Inputs
{
    using System.Collections.Generic;

    /// <summary>
    /// Unlike the four-segment preset, these values are plain sequences, so callers get no count or
    /// index access.
    /// </summary>
    public interface IModelInputMecoPresetThreeSegment : IModelChangeNotifier
    {
        IEnumerable<double> ExpansionThreshold { get; }

        IEnumerable<double> CompressionThreshold { get; }

        IEnumerable<double> GainAtExpansionThreshold { get; }

        IEnumerable<double> GainAtCompThreshold { get; }

        IEnumerable<double> ExpansionRatio { get; }

        IEnumerable<double> SpeechCompressionRatio { get; }

        IEnumerable<double> OCLThreshold { get; }
    }
}
