using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// One memory's compression settings: per channel, three threshold kneepoints with the gain at
    /// each, the expansion ratio below the first, the compression ratio above the third and the
    /// output limit threshold.
    /// </summary>
    public interface IModelInputMecoPreset : IModelChangeNotifier, IHasPresetIndex
    {
        MecoModelInputSource ModelInputSource { get; }

        IReadOnlyList<double> ThresholdKneepoint1 { get; }

        IReadOnlyList<double> ThresholdKneepoint2 { get; }

        IReadOnlyList<double> ThresholdKneepoint3 { get; }

        IReadOnlyList<double> GainAtThresholdKneepoint1 { get; }

        IReadOnlyList<double> GainAtThresholdKneepoint2 { get; }

        IReadOnlyList<double> GainAtThresholdKneepoint3 { get; }

        IReadOnlyList<double> ExpansionRatio { get; }

        IReadOnlyList<double> CompressionRatio3 { get; }

        IReadOnlyList<double> OCLThreshold { get; }

        bool IsWideBandOclEnabled { get; }

        ParameterIdentifier GainAtThresholdKneepoint1ParameterIdentifier { get; }

        IReadOnlyList<double> OclThresholdMaximumValue { get; }

        IReadOnlyList<double> GainMaximumValue { get; }

        IReadOnlyList<double> OclThresholdMaximumDigitalValues { get; }

        double ThresholdQuantumValue { get; }
    }
}
