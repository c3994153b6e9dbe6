/*
 * Declares native fitting-formula target contracts. IDslv5NativeTarget maps an int-keyed Spectrum
 * dictionary to an int-keyed result from side and patient data. INativeDslv5FittingFormula instead
 * takes the hearing aid configuration, a real-ear-to-coupler Spectrum and each threshold Spectrum
 * explicitly. INativeNalNl1FittingFormula has an Initialize step taking patient data and an
 * IAcousticViewConversionService, separate from its target methods, which take thresholds and one
 * input level.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{

    /// <summary>
    /// Abstracts the calculation of a DSL v5.0 nle target.
    /// </summary>
    public interface IDslv5NativeTarget
    {
        IReadOnlyDictionary<int, Spectrum> GenerateTarget(
            Side side,
            IReadOnlyDictionary<int, Spectrum> inputLevelAndStimuli,
            IPatientData patientData);
    }

    public interface INativeDslv5FittingFormula
    {
        IReadOnlyDictionary<int, Spectrum> GetSpeechSplTarget(
            IReadOnlyDictionary<int, Spectrum> inputLevelAndStimuli,
            IPatientData patientData,
            IHearingAidConfiguration hearingAidConfiguration,
            Spectrum realEarToCouplerInsert,
            Spectrum airConductionThresholds,
            Spectrum boneConductionThresholds,
            Spectrum uncomfortableLevelThresholds);
    }

    public interface INativeNalNl1FittingFormula
    {
        void Initialize(IPatientData patientData, VirtualFitting.Services.RealEarModeling.AcousticViewConversion.IAcousticViewConversionService acousticViewConversionService);

        /// <summary>
        /// Takes thresholds for this ear and the other ear, while the OGram variant takes only one
        /// set.
        /// </summary>
        Spectrum GetSpeechInsertionGainTarget(
            Spectrum thisAirConductionThresholds,
            Spectrum otherAirConductionThresholds,
            int inputLevel);

        Spectrum GetSpeechOGramTarget(
            Spectrum airConductionThresholds,
            int inputLevel);

        SpectrumDefinition NalNl1AudiometricSpectrumDefinition { get; }
    }
}
