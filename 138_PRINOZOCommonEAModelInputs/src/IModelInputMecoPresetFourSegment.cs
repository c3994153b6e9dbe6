namespace PRINOZO.Common.EAModel.Inputs
{
    using System.Collections.Generic;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;

    /// <summary>
    /// Contains the AADB 4-segment revision 4.0 inputs needed to perform model
    /// calculations. All values should be normalized by the caller into 16 bit
    /// arrays.
    /// </summary>
    public interface IModelInputMecoPresetFourSegment : IModelChangeNotifier, IHasPresetIndex
    {
        /// <summary>
        /// Gets the type of preset for this instance.
        /// </summary>
        MecoModelInputSource ModelInputSource { get; }

        /// <summary>
        /// Gets the first threshold kneepoint.
        /// </summary>
        IReadOnlyList<double> ThresholdKneepoint1 { get; }

        /// <summary>
        /// Gets the second threshold kneepoint.
        /// </summary>
        IReadOnlyList<double> ThresholdKneepoint2 { get; }

        /// <summary>
        /// Gets the third threshold kneepoint.
        /// </summary>
        IReadOnlyList<double> ThresholdKneepoint3 { get; }

        /// <summary>
        /// Gets the insertion gain at threshold kneepoint 1, which is equal to
        /// p->expansion_gain_around_thr. Also known as ExpRef60.
        /// </summary>
        IReadOnlyList<double> GainAtThresholdKneepoint1 { get; }

        /// <summary>
        /// Gets the insertion gain at threshold kneepoint 2. Tightly related
        /// to the expansion ratio but is not directly calculated. Generally
        /// referred to as GainAt@t2.
        /// </summary>
        IReadOnlyList<double> GainAtThresholdKneepoint2 { get; }

        /// <summary>
        /// Gets the insertion gain at threshold kneepoint 3. Generally referred
        /// to as GainAt@t3.
        /// </summary>
        IReadOnlyList<double> GainAtThresholdKneepoint3 { get; }

        /// <summary>
        /// Gets the expansion ratio, which is equal to p->expansion_ratio_1.
        /// </summary>
        IReadOnlyList<double> ExpansionRatio { get; }

        /// <summary>
        /// Gets the speech compression ratio, which is equal to
        /// p->compression_ratio_speech_3.
        /// </summary>
        IReadOnlyList<double> CompressionRatio3 { get; }

        /// <summary>
        /// Gets the identifier for the gain at threshold, used for tweaks.
        /// </summary>
        ParameterIdentifier GainAtThresholdKneepoint1ParameterIdentifier { get; }

        /// <summary>
        /// Gets the OCL threshold.
        /// </summary>
        IReadOnlyList<double> OCLThreshold { get; }

        /// <summary>
        /// Gets the OCL threshold max value.
        /// </summary>
        IReadOnlyList<double> OclThresholdMaximumValue { get; }

        /// <summary>
        /// Gets the gain max value.
        /// </summary>
        IReadOnlyList<double> GainMaximumValue { get; }

        /// <summary>
        /// Gets the OCL threshold max in digital form.
        /// </summary>
        IReadOnlyList<double> OclThresholdMaximumDigitalValues { get; }

        /// <summary>
        /// Gets a value indicating whether wide band OCL is enabled.
        /// </summary>
        bool IsWideBandOclEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the input is for the soft gain
        /// response.
        /// </summary>
        bool InputIsForSoftGainResponse { get; }

        /// <summary>
        /// Gets the threshold quantum value.
        /// </summary>
        double ThresholdQuantumValue { get; }
    }
}
