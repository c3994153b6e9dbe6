using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The maximum stable digital gain per channel that the feedback measurement found, for each
    /// microphone mode with the feedback canceller off and on.
    /// </summary>
    public interface IModelInputFBCMaxStableGain : IModelChangeNotifier
    {
        IReadOnlyList<double> OmniOffMaxStableDigitalGainCurve { get; }

        IReadOnlyList<double> OmniOnMaxStableDigitalGainCurve { get; }

        IReadOnlyList<double> DirOffMaxStableDigitalGainCurve { get; }

        IReadOnlyList<double> DirOnMaxStableDigitalGainCurve { get; }

        IReadOnlyList<double> DirOffHighFrequencyMaxStableDigitalGainCurve { get; }

        IReadOnlyList<double> DirOnHighFrequencyMaxStableDigitalGainCurve { get; }
    }
}
