/*
 * Declares native target generators and their helpers. Several generators return an int-keyed
 * Spectrum dictionary from a side and a list of int input levels. IEstatNativeTarget instead
 * combines two dictionaries already produced. INalNonLinear2NativeTarget also writes into the
 * calculation dictionary and returns a threshold Spectrum through an out parameter. The Elroto and
 * music sections use two steps: a generator creates a target object for a side, and that object is
 * queried afterwards.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    public interface IEstatNativeTarget
    {
        /// <summary>
        /// Receives the input levels together with two other native target dictionaries, so those
        /// are generated before this call.
        /// </summary>
        IReadOnlyDictionary<int, Spectrum> GenerateTarget(
            IReadOnlyList<int> inputLevels, 
            IReadOnlyDictionary<int, Spectrum> nl1NativeTarget, 
            IReadOnlyDictionary<int, Spectrum> nalrNativeTarget);
    }

    public interface IMaximumTargetProvider
    {
        FittingSpectrum GenerateMaximumTarget(
            CouplerMode couplerMode, 
            IPatientData patientData, 
            FittingFormulaName fittingFormula, 
            bool isNonAcousticEnvironment,
            ISpectrumCalculation spectrumCalculation);
    }

    public interface INalNonLinearNativeTarget
    {
        IReadOnlyDictionary<int, Spectrum> GenerateTarget(Side side, IReadOnlyList<int> inputLevels, IPatientData patientData);
    }


    public interface INalNonLinear3NativeTarget
    {
        IReadOnlyDictionary<int, Spectrum> GenerateTarget(Side side, IReadOnlyList<int> inputLevels, IPatientData patientData);
    }

    public interface INalNonLinear2NativeTarget
    {
        SpectrumDefinition NalNl2AudiometricSpectrumDefintion { get; }

        /// <summary>
        /// Besides the target map, returns the air-conduction threshold Spectrum through an out
        /// parameter, so no second call is needed to obtain it.
        /// </summary>
        IReadOnlyDictionary<int, Spectrum> GenerateTarget(
			Side side,
            IReadOnlyList<int> inputLevels,
			IPatientData patientData,
			IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
			out Spectrum airConductionThresholdSpectrum);
	}

    public interface INalrNativeTarget
    {
        IReadOnlyDictionary<int, Spectrum> GenerateTarget(Side side, IReadOnlyList<int> inputLevels);
    }

    public interface IInterpolatorFactory
    {
        /// <summary>
        /// Builds an IInterpolator from separate x and y value sequences; this factory is handed to
        /// ITargetSinusoidToSpeechConverterFactory.
        /// </summary>
        IInterpolator CreateInterpolator(IEnumerable<double> xValues, IEnumerable<double> yValues);
    }

    #region Elroto: targets, factories, etc
    public interface IElrotoTarget
    {
        /// <summary>
        /// The caller picks the output levels and the output SpectrumDefinition when querying, not
        /// when the target is generated.
        /// </summary>
        IReadOnlyDictionary<int, Spectrum> GetInsertionGainTargets(
            IReadOnlyList<int> outputLevels, 
            SpectrumDefinition outputSpectrumDefinition);
    }

    public interface IElrotoTargetGenerator
    {
        IElrotoTarget GenerateTarget(Side side);
    }

    public interface ITargetSinusoidToSpeechConverter
    {
        IReadOnlyDictionary<int, Spectrum> GetRealEarInsertionGainSpeechTargets(
            IReadOnlyList<int> outputLevels, SpectrumDefinition outputSpectrumDefinition);
    }
    public interface ITargetSinusoidToSpeechConverterFactory
    {
        /// <summary>
        /// Combines a sinusoid target dictionary with an interpolator factory into a converter that
        /// yields real-ear insertion gain speech targets.
        /// </summary>
        ITargetSinusoidToSpeechConverter CreateTargetConverter(
            IReadOnlyDictionary<int, Spectrum> sinusoidTargets,
            IInterpolatorFactory interpolatorFactory);
    }

    public interface ISeewaldMaximumTargetGenerator
    {
        Spectrum GenerateMaximumTarget(Spectrum airConductionThresholds);
    }

    #endregion

    #region Native Music targets
    /// <summary>
    /// Exposes input gain targets plus lists of compression ratios, gains and kneepoints for equal
    /// loudness and compression.
    /// </summary>
    public interface IMusicTarget
    {
        InputGainSpectrum GetInputGainTargets();
        IReadOnlyList<double> CompressionRatios { get; }
        IReadOnlyList<double> GainsAtEqualLoudness { get; }
        IReadOnlyList<double> GainsAtCompression { get; }

        IReadOnlyList<double> ThresholdEqualLoudnessKneepoints { get; }
        IReadOnlyList<double> ThresholdCompressionKneepoints { get; }
    }

    public interface IMusicTargetGenerator
    {
        IMusicTarget GenerateTarget(Side side);
    }
    #endregion

    #region WFA
    public interface IWfaNativeTarget
    {
        IReadOnlyDictionary<int, Spectrum> GenerateTarget(Side side, IReadOnlyList<int> inputLevels);
    }
    #endregion

    public interface IThresholdProvider
    {
        /// <summary>
        /// Returns an SPL threshold Spectrum that depends on CouplerMode as well as patient data.
        /// </summary>
        Spectrum GetSplThreshold(CouplerMode couplerMode, IPatientData patientData);
    }
}
