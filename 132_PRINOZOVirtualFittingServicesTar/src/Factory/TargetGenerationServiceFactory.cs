/*
 * Builds the target generation service for a fitting session by wiring each supported fitting
 * formula to a chain of shared correction steps and pairing the formulas with a maximum-target
 * provider and a threshold provider. CreateComponent reads repositories, platform and
 * configuration from the context and picks Piccolo-specific parts. It builds one DSL wrapper
 * provider that the DSL v5 native target, the maximum-target provider and the threshold provider
 * all share. The formula table always holds six entries, plus one more on Piccolo or three more
 * elsewhere. An optional callback can inspect the DSL-dependent objects once they are built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.TargetGeneration.DSLIOManaged;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulas;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Nl2;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Nl3;
using PRINOZO.VirtualFitting.Services.TargetGeneration.WindowsImplementation.NativeTargets;
using DslioThresholdProvider = PRINOZO.VirtualFitting.Services.TargetGeneration.WindowsImplementation.NativeTargets.DslioThresholdProvider;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Factory
{
    /// <summary>
    /// This factory can conditionally create the TargetGenerationService based upon expected feature (environment) availability.
    /// </summary>
    public class TargetGenerationServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// Read on each CreateComponent call, so a change made after construction affects every
        /// service created later.
        /// </summary>
        public bool SkipApplyingMviToTarget { get; set; }

        /// <summary>
        /// All three arguments are optional, and the callback may be null, in which case it is
        /// never invoked.
        /// </summary>
        public TargetGenerationServiceFactory(
            bool skipApplyingMviToTarget = false, 
            bool invokeViaProxy = false, 
            Action<MaximumTargetProviderUsingDslio, DslioThresholdProvider, Dslv5NativeTarget> inspectDslioDependenciesCallback = null)
        {
            // Passed to the DSL managed wrapper provider on every CreateComponent call.
            _invokeViaProxy = invokeViaProxy;
            _inspectDslioDependenciesCallback = inspectDslioDependenciesCallback;
            SkipApplyingMviToTarget = skipApplyingMviToTarget;
        }

        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // CreateComponent does not repeat this check, so callers are expected to ask here
            // first.
            return context.IsFeatureSupported<Features.Environments.IEnvironmentsFeature>();
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(ITargetGenerationService);

        /// <summary>
        /// Twenty-four frequencies in Hz, from 150 to 9400. Every four-segment formula converts its
        /// result onto this set through one shared FrequencySetConverter.
        /// </summary>
        private static readonly SpectrumDefinition _fourSegmentFrequencySetConverterSpectrumDefinition = new SpectrumDefinition(150, 500, 800, 1100, 1400, 1700, 2000, 2300, 2700, 3000, 3300,
            3600, 3900, 4200, 4500, 4800, 5200, 5600, 6300, 6900, 7500, 8100, 8800, 9400);

        /// <summary>
        /// Twenty-four frequencies in Hz, from 100 to 8000. The three-segment Elroto formula and
        /// the maximum-target provider both use it.
        /// </summary>
        private static readonly SpectrumDefinition _threeSegmentFrequencySetConverterSpectrumDefinition = new SpectrumDefinition(100, 125, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000,
            1250, 1500, 1600, 2000, 2500, 3000, 3150, 4000, 5000, 6000, 6300, 8000);

        /// <summary>
        /// Receives the maximum-target provider, the threshold provider and the DSL v5 native
        /// target after all three are built, so that a caller can inspect the objects that depend
        /// on the DSL wrapper.
        /// </summary>
        private readonly Action<MaximumTargetProviderUsingDslio, DslioThresholdProvider, Dslv5NativeTarget> _inspectDslioDependenciesCallback;
        private readonly bool _invokeViaProxy;

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The provider gives the maximum gain parameter values that feed the gain calculator
            // below.
            var matrixDefiningParameterValuesProvider = context.RepositoryContainer.GetRepository<IMatrixDefiningParameterValuesProvider>();

            // This flag decides the uncomfortable-level offset applier, the non-negative corrector
            // used by the DSL v5 formula, and which extra formulas go into the table.
            var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();

            // Built outside the try block, so a FileNotFoundException raised here propagates
            // without the DSL wrapper message.
            var maximum2CCGainWithoutEnteringOclCalculator = new Maximum2ccGainWithoutEnteringOclCalculator(
                matrixDefiningParameterValuesProvider.GetMaximumMecoGainParameterValues(context.HearingAidConfiguration, context.FirmwareConfigurationVersion),
                context.HearingAidConfiguration,
                context.FirmwareConfigurationVersion, context.LogicalParameterInterfaceVersion,
                context.Logger);


            // The options carry the MVI skip flag to the four-segment and three-segment vent
            // interaction minimizers.
            var targetGenerationOptions = new TargetGenerationOptions(SkipApplyingMviToTarget);

            // Declared before the try block so they are usable after it; the catch always
            // rethrows, so by the return all three have been assigned.
            IReadOnlyDictionary<FittingFormulaName, ITargetGenerator> fittingFormulas;
            IMaximumTargetProvider maximumTargetProvider;
            IThresholdProvider thresholdProvider;
            try
            {
                // On Piccolo an all-zero offset applier is used instead of the regular one. Only
                // the maximum-target provider receives it.
                var uncomfortableLevelOffsetApplier = isPiccolo
                    ? (IUncomfortableLevelOffsetApplier)new UncomfortableLevelAllZeroOffsetApplier()
                    : new UncomfortableLevelOffsetApplier();
                // One wrapper provider is shared by the DSL v5 fitting formula, the maximum-target
                // provider and the threshold provider.
                var wrapperProvider = new DslioManagedWrapperProvider(context.Logger, _invokeViaProxy);
                // The out argument hands back the DSL v5 native target so that it can be passed to
                // the inspection callback further down.
                fittingFormulas = CreateFourSegmentFittingFormulas(wrapperProvider, maximum2CCGainWithoutEnteringOclCalculator, context.HearingAidConfiguration, targetGenerationOptions, isPiccolo,
                    context.Logger, out var dslv5NativeTarget);
                var fourSegmentMaximumTargetProvider = CreateFourSegmentMaximumTarget(wrapperProvider, uncomfortableLevelOffsetApplier, context.Logger);
                // Thresholds are read on the eleven-point audiogram spectrum through the same
                // wrapper provider.
                var fourSegmentThresholdProvider = new DslioThresholdProvider(SpectrumDefinition.Audiogram11, wrapperProvider, context.Logger);
                maximumTargetProvider = fourSegmentMaximumTargetProvider;
                thresholdProvider = fourSegmentThresholdProvider;
                // Invoked inside the try block, so a FileNotFoundException thrown by the callback
                // is also rewrapped with the DSL wrapper message.
                _inspectDslioDependenciesCallback?.Invoke(fourSegmentMaximumTargetProvider, fourSegmentThresholdProvider, dslv5NativeTarget);
            }
            catch (FileNotFoundException ex)
            {
                // Only FileNotFoundException is rewrapped, with the original kept as the inner
                // exception; any other exception propagates unchanged.
                throw new FileNotFoundException("Missing DSLioWrapper.dll or one of its dependencies." +
                    "Dslmio.dll, Dslmiod.dll, dslmio.dat", ex);
            }
            // The service receives the whole formula table, one maximum-target provider and one
            // threshold provider, whatever formula is later used.
            return new TargetGenerationService(fittingFormulas, maximumTargetProvider, thresholdProvider, context.Logger);
        }

        private static MaximumTargetProviderUsingDslio CreateFourSegmentMaximumTarget(IDslioManagedWrapperProvider wrapperProvider, 
            IUncomfortableLevelOffsetApplier uncomfortableLevelOffsetApplier, Logger logger)
        {
            // This provider converts onto the three-segment frequency set, not the four-segment
            // one.
            return new MaximumTargetProviderUsingDslio(wrapperProvider,
                uncomfortableLevelOffsetApplier, _threeSegmentFrequencySetConverterSpectrumDefinition, logger);
        }


        /// <summary>
        /// The name says four-segment, yet on non-Piccolo platforms this method also adds the
        /// three-segment Elroto formula. The out parameter hands back the DSL v5 native target so
        /// the caller's inspection callback can see it.
        /// </summary>
        private static IReadOnlyDictionary<FittingFormulaName, ITargetGenerator> CreateFourSegmentFittingFormulas(IDslioManagedWrapperProvider wrapperProvider,
            IMaximum2ccGainWithoutEnteringOclCalculator maximum2CCGainWithoutEnteringOcl,
            IHearingAidConfiguration hearingAidConfiguration, TargetGenerationOptions targetGenerationOptions, bool isPiccolo, Logger logger, out Dslv5NativeTarget dslv5NativeTarget)
        {
            // One interpolating converter instance is shared by the NAL-NL1, NAL-NL2, NAL-R, DSL
            // v5, WFA and music generators.
            var audiogramSpectrumConverter = new InterpolatingAudiogramSpectrumConverter();
            var nativeNalNl1FittingFormula = new NativeNalNl1FittingFormula(true);
            // Used only by the Estat and NalNonlinear formulas elsewhere, or by the Genesis
            // formula on Piccolo.
            var nalNonLinearNativeTarget = new NalNonLinearNativeTarget(audiogramSpectrumConverter, nativeNalNl1FittingFormula, true, true, logger);
            // The NAL-NL2 native target reuses the same NAL-NL1 formula instance together with a
            // new NAL-NL2 service.
            var nalNonLinear2NativeTarget = new NalNonLinear2NativeTarget(audiogramSpectrumConverter, nativeNalNl1FittingFormula, new NalNl2Service(), true, false, logger);
            var nalNonLinear3NativeTarget = new NalNonLinear3NativeTarget(new NalNl3Service(), logger);
            // One NAL-R native target is shared by the Nalr formula, the WFA native target and the
            // Estat or Genesis formula.
            var nalrNativeTarget = new NalrNativeTarget(audiogramSpectrumConverter, logger);
            // Assigned directly to the out parameter so that the caller and the Dslio5Rule entry
            // hold the same instance.
            dslv5NativeTarget = new Dslv5NativeTarget(audiogramSpectrumConverter, new NativeDslv5FittingFormula(wrapperProvider), logger);
            // The options passed here carry the MVI skip flag set on the factory.
            var fourSegmentTargetVentInteractionMinimizer = new FourSegmentTargetVentInteractionMinimizer(hearingAidConfiguration, logger, targetGenerationOptions);
            // A separate spectrum object with the same twenty-four frequencies as the
            // three-segment field. Every formula except Dslio5Rule, NalNl2 and NalNl3 applies this
            // corrector.
            var airBoneGapCorrector = new AirBoneGapCorrector(new SpectrumDefinition(100, 125, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600, 2000, 2500, 3000, 3150, 4000, 5000, 6000, 6300, 8000),
                logger);
            var fourSegmentHighFrequencyRollOffApplier = new FourSegmentHighFrequencyRollOffApplier(logger);
            var binauralCorrectionApplier = new BinauralCorrectionApplier(logger);
            // This shared instance has no platform flag; the Dslio5Rule entry instead gets its own
            // instance built with isPiccolo.
            var insertionGainTargetInsertionGainNonNegativeCorrector = new InsertionGainTargetInsertionGainNonNegativeCorrector(logger);
            var frequencySetConverter = new FrequencySetConverter(_fourSegmentFrequencySetConverterSpectrumDefinition, logger);
            var fourSegmentLowFrequencyRuleApplier = new FourSegmentLowFrequencyRuleApplier(logger);
            // Used only by the Estat formula, so on Piccolo it is built but not placed in any
            // formula.
            var estatOffsetApplier = new EstatOffsetApplier(logger);
            var compressionLimiter = new CompressionLimiter(logger);
            var targetOverlapCorrector = new TargetOverlapCorrector(logger);
            var sinusoidStimulusTypeViewConverter = new SpeechToSinusoidInputStimulusTypeViewConverter(logger);
            // Speech view leaves gain unlimited through a no-op limiter, and most formulas use it.
            var speechTargetViewConverter = new TargetViewConverter(sinusoidStimulusTypeViewConverter, new NoOpLimitGainToMaximumLevelApplier());
            // Only the Nalr formula uses this sinusoidal view, which limits gain to the maximum
            // level. Both views share the same stimulus converter instance.
            var sinusoidalTargetViewConverter = new TargetViewConverter(sinusoidStimulusTypeViewConverter, new LimitGainToMaximumLevelApplier());
            var fourSegmentTargetOffsetApplier = new FourSegmentTargetOffsetApplier();
            // Only the Genesis formula on Piccolo uses this limiter.
            var gainThresholdLimiter = new GainThresholdLimiter(logger);
            // Twenty-four frequencies from 150 to 9400 Hz. The Estat native target and the Genesis
            // offset applier both use this set.
            var estatFrequencySetConverter = new SpectrumDefinition(150, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600, 2000, 2500, 3000, 3150, 4000, 5000, 6000,
                6300, 8000, 9400);
            var estatNativeTarget = new EstatNativeTarget(estatFrequencySetConverter, logger);
            // Only the music formula applies this limiter, which is built on the maximum 2cc gain
            // calculator created in CreateComponent.
            var gainLimitApplier = new GainLimitApplier(maximum2CCGainWithoutEnteringOcl, logger);
            var musicTargetOffsetApplier = new MusicTargetOffsetApplier(logger);
            // These six entries are present on every platform, so the finished table holds seven
            // formulas on Piccolo and nine on other platforms.
            var fittingFormulas = new Dictionary<FittingFormulaName, ITargetGenerator>
            {
                {
                    FittingFormulaName.Dslio5Rule, new FourSegmentDslv5FittingFormula(dslv5NativeTarget, fourSegmentHighFrequencyRollOffApplier, binauralCorrectionApplier,
                        new InsertionGainTargetInsertionGainNonNegativeCorrector(logger, isPiccolo), frequencySetConverter, fourSegmentLowFrequencyRuleApplier, fourSegmentTargetOffsetApplier,
                        speechTargetViewConverter)
                },
                {
                    FittingFormulaName.Music, new FourSegmentMusicFittingFormula(new MusicTargetGenerator(audiogramSpectrumConverter, logger), fourSegmentTargetVentInteractionMinimizer,
                        airBoneGapCorrector, new FourSegmentMusicHighFrequencyRollOffApplier(logger), binauralCorrectionApplier, insertionGainTargetInsertionGainNonNegativeCorrector, frequencySetConverter,
                        fourSegmentLowFrequencyRuleApplier, fourSegmentTargetOffsetApplier, speechTargetViewConverter, gainLimitApplier, musicTargetOffsetApplier, logger)
                },
                {
                    FittingFormulaName.NalNl2, new FourSegmentNalNonLinear2FittingFormula(nalNonLinear2NativeTarget, fourSegmentHighFrequencyRollOffApplier, binauralCorrectionApplier,
                        insertionGainTargetInsertionGainNonNegativeCorrector, frequencySetConverter, fourSegmentLowFrequencyRuleApplier, fourSegmentTargetOffsetApplier, speechTargetViewConverter,
                        FittingFormulaName.NalNl2)
                },
                {
                    FittingFormulaName.NalNl3, new FourSegmentNalNonLinear3FittingFormula(nalNonLinear3NativeTarget, fourSegmentHighFrequencyRollOffApplier, binauralCorrectionApplier,
                        insertionGainTargetInsertionGainNonNegativeCorrector, frequencySetConverter, fourSegmentLowFrequencyRuleApplier, fourSegmentTargetOffsetApplier, speechTargetViewConverter)
                },
                {
                    FittingFormulaName.Nalr, new FourSegmentNalrFittingFormula(nalrNativeTarget, airBoneGapCorrector, fourSegmentHighFrequencyRollOffApplier, binauralCorrectionApplier,
                        insertionGainTargetInsertionGainNonNegativeCorrector,
                        frequencySetConverter, fourSegmentLowFrequencyRuleApplier, fourSegmentTargetOffsetApplier, sinusoidalTargetViewConverter)
                },
                {
                    FittingFormulaName.Wfa, new FourSegmentWfaFittingFormula(new WfaNativeTarget(audiogramSpectrumConverter, nalrNativeTarget, logger),
                        new WfaLowFrequencyRollOffApplier(audiogramSpectrumConverter, logger), airBoneGapCorrector, fourSegmentHighFrequencyRollOffApplier, binauralCorrectionApplier,
                        insertionGainTargetInsertionGainNonNegativeCorrector,
                        frequencySetConverter, fourSegmentLowFrequencyRuleApplier, fourSegmentTargetOffsetApplier, speechTargetViewConverter)
                },
            };

            // On Piccolo the dictionary holds the Genesis formula and lacks Estat, NalNonlinear
            // and Elroto. On other platforms it is the reverse, so a lookup by formula name must
            // allow for a missing key. Dictionary.Add throws on a duplicate key, so a name used
            // here must not already be among the six entries above.
            if (isPiccolo)
            {
                // Unlike Estat, Genesis uses a Genesis offset applier on the Estat frequency set,
                // adds the gain threshold limiter, and is given its own formula name.
                fittingFormulas.Add(FittingFormulaName.Genesis, new FourSegmentEstat2Point0FittingFormula(
                    nalNonLinearNativeTarget,
                    nalrNativeTarget,
                    estatNativeTarget,
                    fourSegmentTargetVentInteractionMinimizer,
                    airBoneGapCorrector,
                    fourSegmentHighFrequencyRollOffApplier,
                    binauralCorrectionApplier,
                    insertionGainTargetInsertionGainNonNegativeCorrector,
                    frequencySetConverter,
                    fourSegmentLowFrequencyRuleApplier,
                    new GenesisOffsetApplier(estatFrequencySetConverter, logger),
                    compressionLimiter,
                    targetOverlapCorrector,
                    fourSegmentTargetOffsetApplier,
                    speechTargetViewConverter,
                    gainThresholdLimiter,
                    FittingFormulaName.Genesis));
            }
            else
            {
                // The Estat formula combines the NAL-NL1, NAL-R and Estat native targets and
                // applies both the compression limiter and the overlap corrector.
                fittingFormulas.Add(FittingFormulaName.Estat, new FourSegmentEstatFittingFormula(
                    nalNonLinearNativeTarget,
                    nalrNativeTarget,
                    estatNativeTarget,
                    fourSegmentTargetVentInteractionMinimizer,
                    airBoneGapCorrector,
                    fourSegmentHighFrequencyRollOffApplier,
                    binauralCorrectionApplier,
                    insertionGainTargetInsertionGainNonNegativeCorrector,
                    frequencySetConverter,
                    fourSegmentLowFrequencyRuleApplier,
                    estatOffsetApplier,
                    compressionLimiter,
                    targetOverlapCorrector,
                    fourSegmentTargetOffsetApplier,
                    speechTargetViewConverter));

                // Like Estat it applies the overlap corrector, but it has no compression limiter
                // and no formula-specific offset step.
                fittingFormulas.Add(FittingFormulaName.NalNonlinear, new FourSegmentNalNonLinearFittingFormula(
                    nalNonLinearNativeTarget,
                    airBoneGapCorrector,
                    fourSegmentHighFrequencyRollOffApplier,
                    binauralCorrectionApplier,
                    insertionGainTargetInsertionGainNonNegativeCorrector,
                    frequencySetConverter,
                    fourSegmentLowFrequencyRuleApplier,
                    targetOverlapCorrector,
                    fourSegmentTargetOffsetApplier,
                    speechTargetViewConverter));

                // Elroto alone uses the three-segment pipeline. It has a real-ear SPL non-negative
                // corrector and linear extrapolation onto the three-segment spectrum, and it has
                // no roll-off or low-frequency rule step.
                fittingFormulas.Add(FittingFormulaName.Elroto, new ThreeSegmentElrotoFittingFormula(new ElrotoTargetGenerator(new LinearInterpolatorFactory(),
                        new ElrotoTargetSinusoidToSpeechConverterFactory()),
                    airBoneGapCorrector,
                    binauralCorrectionApplier,
                    new RealEarSplTargetInsertionGainNonNegativeCorrector(logger),
                    new FrequencySetConverter(_threeSegmentFrequencySetConverterSpectrumDefinition, logger, ExtrapolationMethod.None),
                    new ThreeSegmentTargetVentInteractionMinimizer(logger, targetGenerationOptions),
                    new ThreeSegmentTargetOffsetApplier(),
                    speechTargetViewConverter));
            }

            // Returned as a read-only view; the entries are fixed once this method ends.
            return fittingFormulas;
        }
    }
}
