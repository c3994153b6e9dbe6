/*
 * Read-only calculation results: static filters with their normalizations, receiver and microphone
 * linearity, the noise level, the two-tap enable flag, and JMA weights.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;

/// <summary>
/// IReadCalculationResultStrategy.exec takes this adapter and returns MaxStableGainInputs, the
/// input type of the gain calculator.
/// </summary>
public interface IReadCalculationResultAdapter
{
    int CalFBCStaticFilterNormalization { get; }

    IReadOnlyList<double> CalFBCStaticFilter { get; }

    int CalDirFBCStaticFilterNormalization { get; }

    IReadOnlyList<double> CalDirFBCStaticFilter { get; }

    IReadOnlyList<double> CalReceiverLinearity { get; }

    IReadOnlyList<double> CalMicrophoneLinearity { get; }

    double NoiseGeneratorLevel { get; }

    bool FBCTwoTapFilterEnable { get; }

    int CalDir2FBCStaticFilterNormalization { get; }

    IReadOnlyList<double> CalDir2FBCStaticFilter { get; }

    double JMAWeightShift { get; }

    IReadOnlyList<double> JMAOmniWeights { get; }

    IReadOnlyList<double> JMAFrontDipoleWeights { get; }

    IReadOnlyList<double> JMARearDipoleWeights { get; }

    IReadOnlyList<double> FBCReserved { get; }
}
