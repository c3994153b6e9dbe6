using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration
{
    /// <summary>
    /// Hands out the target engine through a lock call rather than a property, so each caller gets
    /// its own exclusive, disposable handle instead of one shared instance. Any caller that holds a
    /// handle sees only the state it configured itself.
    /// </summary>
    public interface IDslioManagedWrapperProvider
    {
        /// <summary>
        /// The returned wrapper is IDisposable, and disposing it ends this caller's access to the
        /// engine, so take it in a using block. Do the initialize, LTASS and compression-threshold
        /// setup on the same handle before asking it for targets, thresholds or UCLs, because those
        /// values come from the state configured on it. Do not keep the handle after disposal or
        /// share it across callers, since that defeats the exclusive access the lock provides.
        /// </summary>
        IDslioManagedWrapper LockDslioManagedWrapper();
    }

    /// <summary>
    /// This interface provides methods that are used by target generation functions. Functions exist for generation of
    /// NAL-NL2 targets, maximum output targets and custom 2cc coupler/Real Ear difference targets
    /// </summary>
    public interface IDslioManagedWrapper : IDisposable
    {
        /// <summary>
        /// Initialize DSLIO for NAL-NL2 target calculation.
        /// </summary>
        /// <param name="style">The DSL 4.1 style the patient has been fit into.</param>
        /// <param name="realEarToCouplerInsert">An insert measurement derived using <seealso cref="IRules.MeasureRealEarToCoupler"/>.</param>
        /// <param name="airConductionThresholds">Air conduction thresholds.</param>
        /// <param name="boneConductionThresholds">Bone conduction thresholds.</param>
        /// <param name="uncomfortableLevelThresholds">Thresholds measured using a headphone</param>
        void InitializeForTargetGeneration(IPatientData patientData, Style style, IFittingFormulaOptions fittingFormulaOptions,Spectrum realEarToCouplerInsert, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds);

        /// <summary>
        /// Initialize DSLIO for maximum output target calculation.
        /// </summary>
        /// <param name="style">The DSL 4.1 style the patient has been fit into.</param>
        /// <param name="realEarToCouplerDifference">An REC difference derived using <seealso cref="IRules.MeasureRealEarToCoupler"/>.</param>
        /// <param name="airConductionThresholds">Air conduction thresholds.</param>
        /// <param name="boneConductionThresholds">Bone conduction thresholds.</param>
        /// <param name="uncomfortableLevelThresholds">Thresholds measured using a headphone</param>
        void InitializeForMaximumOutputTargetGeneration(IPatientData patientData, Style style, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerDifference, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds);

        /// <summary>
        /// Initialize DSLIO for comparing our output levels to custom 2cc coupler adjusted 
        /// threshold and UCL levels converted to SPL. Provides the RE difference for NAL-NL2 targets
        /// derived using <paramref name="bteConnector"/> rather than <paramref name="realEarToCouplerDifference"/>.
        /// </summary>
        /// <param name="patientData">Patient information.</param>
        /// <param name="style">The Aid style.</param>
        /// <param name="bteConnector">A BTE connector.</param>
        /// <param name="fittingFormulaOptions">Fitting options for the algorithm.</param>
        /// <param name="realEarToCouplerDifference">Real ear difference/Coupler gain measured
        /// using <paramref name="bteConnector"/>.</param>
        /// <param name="insertRealEarCouplerDifference">Difference measured 
        /// using <paramref name="bteConnector"/> with a pre-closed receiver.</param>
        /// <param name="airConductionThresholds">Air Conduction thresholds.</param>
        /// <param name="boneConductionThresholds">Bone conduction thresholds.</param>
        /// <param name="uncomfortableLevelThresholds">Thresholds measured using a headphone. Must NOT be
        /// converted to SPL.</param>
        void InitializeForThresholdsAndUcls(IPatientData patientData, Style style, BteConnector bteConnector, IFittingFormulaOptions fittingFormulaOptions, Spectrum realEarToCouplerDifference, Spectrum insertRealEarCouplerDifference, Spectrum airConductionThresholds, Spectrum boneConductionThresholds, Spectrum uncomfortableLevelThresholds);

        /// <summary>
        /// Sets the LTASS values to either user-defined or default(DAK version based)
        /// </summary>
        /// <param name="useUserDefinedLtass">User defined LTASS(True) or default from Component(False)</param>
        void SetLtassToUserDefined(bool useUserDefinedLtass);

        /// <summary>
        /// Sets the speech input LTASS
        /// </summary>
        void SetSpeechInputLtass(Spectrum ltassSpectrum);

        /// <summary>
        /// Set the compression threshold.
        /// </summary>
        /// <param name="compressionThreshold">Input spectrum with units of dB SPL.</param>
        void SetCompressionThreshold(Spectrum compressionThreshold);

        /// <summary>
        /// Calculate a gain target.
        /// </summary>
        /// <param name="inputLevel">Input level to the hearing aid in dB SPL.</param>
        /// <returns>The gain target (units Gain).</returns>
        Spectrum CalculateTarget(int inputLevel);

        /// <summary>
        /// Get the UCLs in the appropriate coupler mode format.
        /// </summary>
        /// <param name="couplerMode">Current coupler mode.</param>
        /// <param name="measuredUncomfortableLevelThresholds">A spectrum of UCLs measured in headphones.</param>
        /// <returns>Spectrum representing UCL for the requested type.</returns>
        Spectrum GetUncomfortableLevelThresholds(CouplerMode couplerMode, Spectrum measuredUncomfortableLevelThresholds);

        /// <summary>
        /// Get the thresholds in the appropriate coupler mode format.
        /// </summary>
        /// <param name="couplerMode">Current coupler mode.</param>
        /// <returns>Spectrum representing thresholds for the requested type.</returns>
        Spectrum GetSplThresholds(CouplerMode couplerMode, Spectrum inputAudiogramSpectrum, Style style);

        /// <summary>
        /// Get the compression threshold value from the CT_Scale1 ..16 entry in DP40_RuleSet entry for the desired style.
        /// </summary>
        /// <returns>A spectrum of compression thresholds.</returns>
        Spectrum GetRawCompressionThresholds();

        /// <summary>
        /// Check to see if a level is valid given the current DSLIO configuration. NOTE: Since DSLIO is used for hearing
        /// aid fitting a value of 0 is allowed since this indicates the session only contains a thresholds test and
        /// 1 is subtracted when that occurs. This method will return 'true' for the value of -1.0.
        /// </summary>
        /// <param name="level">Value to check. nan or infinity not allowed.</param>
        bool IsValidLevel(double level);
    }
}
