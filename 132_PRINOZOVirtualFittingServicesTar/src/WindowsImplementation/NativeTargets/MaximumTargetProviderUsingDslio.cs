namespace PRINOZO.VirtualFitting.Services.TargetGeneration.WindowsImplementation.NativeTargets
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.EAModel;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.DataAccess;
    using PRINOZO.VirtualFitting.Features.AcousticOptions;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration;
    using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
    using PRINOZO.VirtualFitting.Features.PatientInfo;
    using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
    using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
    using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;

    /// <summary>
    /// A maximum target provider using the DSLIO managed library
    /// </summary>
    public class MaximumTargetProviderUsingDslio : IMaximumTargetProvider
    {
        /// <summary>
        /// The hearing aid configuration feature
        /// </summary>
        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>
        /// The patient information feature
        /// </summary>
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;

        /// <summary>
        /// The Acoustic View conversion data provider
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticViewConversionDataProvider _acousticViewConversionDataProvider;

        /// <summary>
        /// The Acoustic View conversion fitting service
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        /// <summary>
        /// The model input spectrum definition provider
        /// </summary>
        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider;

        /// <summary>
        /// The fitting configuration feature
        /// </summary>
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// The fitting formula options
        /// </summary>
        [NeedsDependency]
        private readonly IFittingFormulaOptions _fittingFormulaOptions;

        /// <summary>
        /// The acoustic options feature
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        /// <summary>
        /// The conditionally needed measured real-ear data feature
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        /// <summary>
        /// The UCL offset applier
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IUncomfortableLevelOffsetApplier _uncomfortableLevelOffsetApplier;

        /// <summary>
        /// The DSLIO managed wrapper provider
        /// </summary>
        private readonly IDslioManagedWrapperProvider _dslioManagedWrapperProvider;

        /// <summary>
        /// The output spectrum definition to target when using DSL for max target generation
        /// </summary>
        private readonly SpectrumDefinition _outputSpectrumDefinition;

        /// <summary>
        /// The categorized logger
        /// </summary>
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaximumTargetProviderUsingDslio"/> class.
        /// </summary>
        /// <param name="dslioManagedWrapperProvider">The DSLIO managed wrapper provider</param>
        /// <param name="uncomfortableLevelOffsetApplier">The UCL offset applier</param>
        /// <param name="outputSpectrumDefinition">The output spectrum definition to target when using DSL for max target generation</param>
        /// <param name="logger">The logger</param>
        public MaximumTargetProviderUsingDslio(IDslioManagedWrapperProvider dslioManagedWrapperProvider, IUncomfortableLevelOffsetApplier uncomfortableLevelOffsetApplier, SpectrumDefinition outputSpectrumDefinition, Logger logger)
        {
            // All constructor arguments are required, and a null one fails at once. The fields
            // marked NeedsDependency are filled separately.
            this._dslioManagedWrapperProvider = dslioManagedWrapperProvider.ThrowIfNull("dslioManagedWrapperProvider");
            this._outputSpectrumDefinition = outputSpectrumDefinition.ThrowIfNull("outputSpectrumDefinition");
            this._uncomfortableLevelOffsetApplier = uncomfortableLevelOffsetApplier.ThrowIfNull("uncomfortableLevelOffsetApplier");
            this._categorizedLogger = logger.ThrowIfNull("logger").BindCategory(this);
        }

        /// <summary>
        /// Generates the maximum target given patient data
        /// </summary>
        /// <param name="couplerMode">The coupler mode</param>
        /// <param name="patientData">The patient data</param>
        /// <param name="fittingFormula">The fitting formula</param>
        /// <param name="isNonAcousticEnvironment">A value indicating whether the provider is in a non-acoustic environment</param>
        /// <param name="spectrumCalculation">The spectrum calculation</param>
        /// <returns>The calculated maximum target in coupler</returns>
        public FittingSpectrum GenerateMaximumTarget(CouplerMode couplerMode, IPatientData patientData, FittingFormulaName fittingFormula, bool isNonAcousticEnvironment, ISpectrumCalculation spectrumCalculation)
        {
            patientData.ThrowIfNull("patientData");
            Side side = this._fittingConfigurationFeature.Side.Position.AsEnum();
            // The UCL target is always built in this fixed coupler, whatever couplerMode the
            // caller asks for; conversion to couplerMode happens only at the end, so the offset
            // step always sees the same coupler.
            CouplerMode invariantUclCouplerMode = CouplerMode.TwoCc;
            IAudiogram audiogram = this._patientInformationFeature.GetAudiogramForSide(side);
            Spectrum uncomfortableLevelThresholds = audiogram.GetUncomfortableLevelsForDslv5();
            // Bone conduction is optional. When no values are entered it stays null and is passed
            // on as null.
            Spectrum boneConductionThresholds = audiogram.BoneConductionThresholds?.ToSpectrumExcludingNoResponsePoints();
            // A null UCL spectrum means no usable measured values, so the library predicts them. A
            // non-null one, even a partial one, is used as entered.
            var uclValuesAreMeasured = uncomfortableLevelThresholds != null;

            this._categorizedLogger.Debug("Starting generation of max target for " + side);
            this._categorizedLogger.Debug(
                $"Getting UCLs from {(uclValuesAreMeasured ? "user entered values" : "DSL")} for {side}");

            // Both branches return a spectrum in invariantUclCouplerMode. Measured values are
            // converted onto the output definition. Predicted values come from the library and are
            // interpolated onto the same definition before they are returned.
            var uncomfortableLevelTargetInCoupler = uclValuesAreMeasured switch
            {
                true => MaximumTargetHelper.GetUncomfortableThresholdsFromUserEnteredValues(
                    uncomfortableLevelThresholds,
                    invariantUclCouplerMode,
                    fittingFormula,
                    this._acousticViewConversionService,
                    this._outputSpectrumDefinition,
                    spectrumCalculation),
                _ => this.GetUncomfortableThresholdsFromDslio(
                    uncomfortableLevelThresholds,
                    invariantUclCouplerMode,
                    fittingFormula,
                    patientData,
                    boneConductionThresholds,
                    side),
            };

            // Recording intermediate results is optional. A null spectrumCalculation skips only
            // the recording, not the computation.
            if (spectrumCalculation is not null)
            {
                var title = uclValuesAreMeasured ? "Measured UCL target" : "UCL target";
                spectrumCalculation.SetResult(uncomfortableLevelTargetInCoupler, title);
            }

            this._categorizedLogger.Debug("Getting UCL offset for " + side);
            // The offset is applied in the invariant coupler, before the view conversion, so its
            // values refer to that coupler.
            var offsetApplied = this._uncomfortableLevelOffsetApplier
                .CreateUncomfortableLevelOffsetAppliedMaximumTarget(
                    uncomfortableLevelTargetInCoupler,
                    fittingFormula);

            if (spectrumCalculation is not null)
            {
                spectrumCalculation.SetResult(offsetApplied, "UCL target offset applied");
            }

            // The maximum target is wrapped as a fullband spectrum whose companion spectrum is
            // empty, built on the same definition. It is tagged with the invariant coupler so the
            // conversion below knows its source view.
            var finalOutput = new FittingSpectrum(
                offsetApplied,
                Bandwidth.ThirdOctave,
                new Spectrum(offsetApplied.Definition),
                200,
                invariantUclCouplerMode,
                InputStimulusType.PureTone,
                LevelUnit.dBSPL);

            this._categorizedLogger.Debug("Max target generation complete for " + side);

            // Only here is the target converted from the invariant coupler to the caller's
            // couplerMode and view.
            return this._acousticViewConversionService.ConvertToAcousticView(
                finalOutput,
                couplerMode,
                LevelUnit.dBSPL,
                fittingFormula,
                isNonAcousticEnvironment,
                spectrumCalculation);
        }

        /// <summary>
        /// Gets the uncomfortable thresholds in the insert earphone coupler from the DSL library
        /// </summary>
        /// <param name="uncomfortableLevelThresholds">The thresholds of discomfort</param>
        /// <param name="couplerMode">The insert coupler type</param>
        /// <param name="fittingFormula">The fitting formula</param>
        /// <param name="patientData">The patient data</param>
        /// <param name="boneConductionThresholds">The bone conduction thresholds</param>
        /// <param name="side">The side</param>
        /// <returns>The calculated uncomfortable thresholds in coupler</returns>
        private Spectrum GetUncomfortableThresholdsFromDslio(Spectrum uncomfortableLevelThresholds, CouplerMode couplerMode, FittingFormulaName fittingFormula, IPatientData patientData, Spectrum boneConductionThresholds, Side side)
        {
            // Air conduction thresholds prefer averaged values, chosen by the configured formula
            // position rather than by the fittingFormula argument.
            var airConductionThresholds = this._patientInformationFeature.GetConductionThresholdsPreferringAverage(side, this._fittingConfigurationFeature.FittingFormula.Position);
            // Measured real-ear data is an optional dependency. When it, or its V2 sub-feature, is
            // absent, TALNOMEX modeling is turned off and its version and index default to 0.
            var acousticModelOptimization = this._measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV2SubFeature;
            Spectrum deltaRecd = this._acousticViewConversionDataProvider.GetInsertRealEarCouplerDifference(fittingFormula, patientData.Birthdate, patientData.Gender, this._hearingAidConfiguration, this._acousticOptionsFeature.GetBteConnector(), this._fittingFormulaOptions, acousticModelOptimization?.IsTalnomexBasedAcousticModelingEnabled ?? false, acousticModelOptimization?.TalnomexBasedAcousticModelingVersionNumber ?? 0, acousticModelOptimization?.TalnomexBasedAcousticModelingIndex ?? 0);
            // The RECD grid is the union of its own frequencies and the model input frequencies,
            // plus 750 Hz, in ascending order. Union drops duplicates, but Concat adds 750 again
            // even if it is already present. For example, RECD at {250, 500, 1000} and input at
            // {500, 2000} give {250, 500, 750, 1000, 2000}.
            var orderedSpectrumDefinition = new SpectrumDefinition(
                deltaRecd.Frequencies.Union(this._modelSpectrumProvider.GetInputSpectrumDefinition().Frequencies)
                    .Concat(new[] { 750 })
                    .OrderBy(frequency => frequency));
            // Interpolating onto that grid gives the library a RECD value at every frequency it
            // may evaluate, including 750 Hz.
            deltaRecd = deltaRecd.AdaptWithInterpolation(orderedSpectrumDefinition);

            this._categorizedLogger.Debug("Initializing DSL for max target generation for " + side);
            Spectrum targetOutput;

            // The wrapper is held under a lock for the whole block, so initialisation and the UCL
            // query run as one unit; splitting them across two locks could let another caller
            // reinitialise the library in between.
            using (var dslioManagedWrapper = this._dslioManagedWrapperProvider.LockDslioManagedWrapper())
            {
                // Measured UCLs are passed here too, though on this path they are null, which
                // leaves the library to predict discomfort levels from the thresholds.
                dslioManagedWrapper.InitializeForMaximumOutputTargetGeneration(
                    patientData,
                    this._hearingAidConfiguration.Style,
                    this._fittingFormulaOptions,
                    deltaRecd,
                    airConductionThresholds,
                    boneConductionThresholds,
                    uncomfortableLevelThresholds);

                this._categorizedLogger.Debug("Getting UCL thresholds from DSL for " + side);
                targetOutput =
                    dslioManagedWrapper.GetUncomfortableLevelThresholds(couplerMode, uncomfortableLevelThresholds);

                // A null result means the library produced no valid values at any frequency, so
                // there is no target to go on with.
                if (targetOutput == null)
                {
                    // The same message is logged with the inputs and then thrown, so the exception
                    // and the log entry can be matched up.
                    var baseMessage =
                        "Getting UCL thresholds from DSLIOMain returned all invalid values for " + side;

                    var messageBuilder = new StringBuilder();
                    messageBuilder.AppendLine(baseMessage);
                    messageBuilder.AppendLine("AC Thresholds " + airConductionThresholds.ToString("f3"));
                    messageBuilder.AppendLine("BC Thresholds " + boneConductionThresholds?.ToString("f3"));
                    messageBuilder.AppendLine("UCLs " + uncomfortableLevelThresholds?.ToString("f3"));
                    messageBuilder.AppendLine("Age " + patientData.Birthdate.ToString(CultureInfo.InvariantCulture));
                    messageBuilder.AppendLine("Gender " + patientData.Gender);
                    messageBuilder.AppendLine("Coupler mode " + couplerMode);
                    messageBuilder.AppendLine("Fitting formula " + fittingFormula);
                    messageBuilder.AppendLine("Insert RECD " + deltaRecd.ToString("f3"));
                    messageBuilder.AppendLine("Style " + this._hearingAidConfiguration.Style);
                    messageBuilder.AppendLine("Fitting formula options");
                    messageBuilder.AppendLine(this._fittingFormulaOptions.ToString());
                    // The builder's ToString is passed as a method group, so the text is built
                    // only when the logger asks for it.
                    this._categorizedLogger.Debug(messageBuilder.ToString);

                    throw new InvalidOperationException(baseMessage);
                }

                // Library output is put onto the configured output definition, the same one the
                // measured-UCL path uses, so both paths yield the same frequencies.
                targetOutput = targetOutput.AdaptWithInterpolation(this._outputSpectrumDefinition);
            }

            this._categorizedLogger.Debug("Completed UCL thresholds from DSL for " + side);
            return targetOutput;
        }
    }
}
