/*
 * Produces hearing-threshold spectra in SPL for the side set in the fitting configuration by
 * driving the DSL wrapper. GetSplThreshold builds an insert RECD through GetRecdInsert and a
 * hearing-aid RECD, both on a fixed frequency list. It then locks the wrapper, initializes it with
 * patient, style, BTE connector, options, RECDs and audiogram thresholds, and requests thresholds
 * for the given coupler mode. The result is resampled onto the output definition from the
 * constructor. When the wrapper yields null, the inputs are logged and an
 * InvalidOperationException is thrown.
 */
using System;
using System.Text;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;
using System.Globalization;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.WindowsImplementation.NativeTargets
{
    public class DslioThresholdProvider : IThresholdProvider
    {
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        [NeedsDependency]
        private readonly IAcousticViewConversionDataProvider _acousticViewConversionDataProvider;

        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        [NeedsDependency]
        private readonly IFittingFormulaOptions _fittingFormulaOptions;

        [NeedsDependency(Required = false)]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        private readonly IDslioManagedWrapperProvider _dslioManagedWrapperProvider;
        /// <summary>
        /// Used twice: as the frequency set when requesting the hearing-aid RECD, and as the
        /// frequency set the returned thresholds are resampled onto.
        /// </summary>
        private readonly SpectrumDefinition _outputSpectrumDefinition;
        private readonly ICategorizedLogger _categorizedLogger;

        public DslioThresholdProvider(
            SpectrumDefinition outputSpectrumDefinition,
            IDslioManagedWrapperProvider dslioManagedWrapperProvider,
            Logger logger) 
        {
            _dslioManagedWrapperProvider = dslioManagedWrapperProvider.ThrowIfNull(nameof(dslioManagedWrapperProvider));
            _outputSpectrumDefinition = outputSpectrumDefinition.ThrowIfNull(nameof(outputSpectrumDefinition));
            // The logger is bound to this instance's category, so every Debug call below is logged
            // under it.
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        public Spectrum GetSplThreshold(CouplerMode couplerMode, IPatientData patientData)
        {
            // Throws at once for a null patient, before any logging or wrapper work.
            patientData.ThrowIfNull(nameof(patientData));

            // We do 100 to 8000, since that is the minimum range that DSLIOMain expects.  Outside of that range, DSLIOMain doesn't do much and units in the app may not exist.
            var spectrumDefinition = new SpectrumDefinition(new[] { 100, 125, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600,
                2000, 2500, 3000, 3150, 4000, 5000, 6000, 6300, 8000 });
            // The side comes from the fitting configuration rather than from the caller, and it
            // drives the audiogram lookups and every log message.
            var side = _fittingConfigurationFeature.Side.Position.AsEnum();

            _categorizedLogger.Debug("Starting generation of SPL thresholds for " + side);

            var fittingFormula = _fittingConfigurationFeature.FittingFormula.Position;

            // The insert RECD is computed before the wrapper is locked and already sits on the
            // fixed frequency list above.
            var insertRecd = GetRecdInsert(patientData, spectrumDefinition);

            var audiogram = _patientInformationFeature.GetAudiogramForSide(side);
            // The same air conduction spectrum feeds both the wrapper initialization and the
            // threshold request.
            var ac = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side);
            _categorizedLogger.Debug("Initializing DSL for SPL thresholds generation for " + side);
            Spectrum thresholds;
            using (var dslioManagedWrapper = _dslioManagedWrapperProvider.LockDslioManagedWrapper())
            {
                // The hearing-aid RECD may be null. In that case the null-conditional skips
                // resampling and null is passed on to the wrapper.
                var hearingAidRecd = _acousticViewConversionService.GetRealEarCouplerDifferenceForHearingAid(
                                _outputSpectrumDefinition,
                                fittingFormula)?.AdaptWithInterpolation(spectrumDefinition);

                // The bone conduction and UCL arguments become null when the audiogram or either
                // member is missing. The insert RECD and conduction thresholds are passed as built
                // above.
                dslioManagedWrapper.InitializeForThresholdsAndUcls(patientData,
                    _hearingAidConfiguration.Style,
                    _acousticOptionsFeature.GetBteConnector(),
                    _fittingFormulaOptions,
                    hearingAidRecd,
                    insertRecd,
                    ac,
                    audiogram?.BoneConductionThresholds?.ToInterpolatedSpectrum(),
                    audiogram?.UncomfortableLevel?.ToInterpolatedSpectrum());

                _categorizedLogger.Debug("Getting SPL thresholds from DSL for " + side);
                // A null result from the wrapper stays null through the null-conditional and is
                // caught by the check below.
                thresholds = dslioManagedWrapper.GetSplThresholds(
                    couplerMode,
                    ac,
                    _hearingAidConfiguration.Style)?.AdaptWithInterpolation(_outputSpectrumDefinition);

                // A null result counts as failure: the inputs are logged together and an exception
                // is thrown, and the using block still disposes the wrapper.
                if (thresholds == null)
                {
                    var message = "Getting SPL thresholds from DSLIOMain returned all invalid values for " + side;
                    var sb = new StringBuilder();
                    sb.AppendLine(message);
                    sb.AppendLine("AC Thresholds " + ac?.ToString("f3"));
                    sb.AppendLine("BC Thresholds " + audiogram?.BoneConductionThresholds?.ToInterpolatedSpectrum()?.ToString("f3"));
                    sb.AppendLine("UCLs " + audiogram?.UncomfortableLevel?.ToInterpolatedSpectrum()?.ToString("f3"));
                    // The birthdate is written with the invariant culture so the log text does not
                    // vary with the machine locale.
                    sb.AppendLine("Age " + patientData.Birthdate.ToString(CultureInfo.InvariantCulture));
                    sb.AppendLine("Gender " + patientData.Gender);
                    sb.AppendLine("Coupler mode " + couplerMode);
                    sb.AppendLine("Fitting formula " + fittingFormula);
                    sb.AppendLine("RECD hearing aid " + hearingAidRecd?.ToString("f3"));
                    sb.AppendLine("Insert RECD " + insertRecd.ToString("f3"));
                    sb.AppendLine("Style " + _hearingAidConfiguration.Style);
                    sb.AppendLine("BTE connector " + _acousticOptionsFeature.GetBteConnector());
                    sb.AppendLine("Fitting formula options");
                    sb.AppendLine(_fittingFormulaOptions.ToString());

                    // The method group sb.ToString is passed, so the Debug overload used here
                    // takes a delegate rather than a string.
                    _categorizedLogger.Debug(sb.ToString);
                    throw new InvalidOperationException(message);
                }
            }

            _categorizedLogger.Debug("Completed SPL thresholds from DSL for " + side);
            return thresholds;
        }

        /// <summary>
        /// Insert RECD for the current fitting formula, resampled to the given frequencies. The
        /// TALNOMEX settings fall back to disabled, version 0 and index 0 when the measured real-ear
        /// feature or its V2 sub-feature is absent.
        /// </summary>
        private Spectrum GetRecdInsert(IPatientData patientData, SpectrumDefinition spectrumDefinition)
        {
            // The formula is read again from the fitting configuration rather than passed in by
            // GetSplThreshold.
            var fittingFormula = _fittingConfigurationFeature.FittingFormula.Position;

            // The as cast also yields null for any other sub-feature type, in which case the
            // defaults apply.
            var measureRealEarFeature = _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV2SubFeature;

            // Re-calculate the RECD because feedback could have happened, and it may have changed the settings.
            return _acousticViewConversionDataProvider.GetInsertRealEarCouplerDifference(
                    fittingFormula,
                    patientData.Birthdate,
                    patientData.Gender,
                    _hearingAidConfiguration,
                    _acousticOptionsFeature.GetBteConnector(),
                    _fittingFormulaOptions,
                    measureRealEarFeature?.IsTalnomexBasedAcousticModelingEnabled ?? false,
                    measureRealEarFeature?.TalnomexBasedAcousticModelingVersionNumber ?? 0,
                    measureRealEarFeature?.TalnomexBasedAcousticModelingIndex ?? 0)
                .AdaptWithInterpolation(spectrumDefinition);
        }
    }
}
