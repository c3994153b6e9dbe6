/*
 * Converts hearing-aid fitting spectra between four acoustic views: 2cc coupler or real ear, each
 * in dB SPL or as gain. It also supplies the correction curves that link those views. Every public
 * conversion goes through ConvertToAcousticView, which picks a direct converter or a chain of
 * converters based on the source coupler mode and level unit. Each correction (vent in/out, RECD,
 * residual cavity, unaided gain, microphone location effect) comes from the injected data
 * provider, or from measured, modelled or auto-fit data when a measured-real-ear sub-feature is
 * active, and is then interpolated onto the working spectrum definition. The hearing aid
 * configuration, acoustic options, patient data and fitting formula options are shared state read
 * on every call. After the first deserialization, the class also keeps the average REUG and RECD
 * in the formula options up to date. An optional ISpectrumCalculation records each arithmetic step
 * under a text label.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

using PRINOZO.TeldeLia.Definition.ProductStructures;

using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion.Implementation
{
    /// <summary>
    /// Holds no cached curves: every conversion re-reads the current configuration, options and
    /// patient data at call time, so a change to any of them shows up in the next result. The only
    /// state this class writes is the replaced configuration and two flags for event subscription.
    /// </summary>
    public class AcousticViewConversionService
        : IAcousticViewConversionService,
          IMatrixChangeListener,
          IDependencyResolutionListener
    {
        #region IAcousticViewConversionService Members

        /// <summary>
        /// Each of these four wrappers fixes a target coupler mode and level unit and defers to
        /// ConvertToAcousticView. A spectrum already in the requested view therefore comes back as
        /// the same instance. This one targets RealEar with dB SPL.
        /// </summary>
        public FittingSpectrum ConvertToRealEarAidedResponse(FittingSpectrum fittingSpectrum, FittingFormulaName fittingFormulaName, bool isNonAcousticInput = false, ISpectrumCalculation spectrumCalculation = null)
        {
            return ConvertToAcousticView(fittingSpectrum, CouplerMode.RealEar, LevelUnit.dBSPL, fittingFormulaName, isNonAcousticInput, spectrumCalculation);
        }

        /// <summary>
        /// Targets RealEar with LevelUnit.Gain, the insertion-gain view that the real-ear
        /// converters below add to or subtract from the unaided gain.
        /// </summary>
        public FittingSpectrum ConvertToRealEarInsertionGain(FittingSpectrum fittingSpectrum, FittingFormulaName fittingFormulaName, bool isNonAcousticInput = false, ISpectrumCalculation spectrumCalculation = null)
        {
            return ConvertToAcousticView(fittingSpectrum, CouplerMode.RealEar, LevelUnit.Gain, fittingFormulaName, isNonAcousticInput, spectrumCalculation);
        }

        /// <summary>
        /// Targets TwoCc with dB SPL; a real-ear source reaches it only through a chain that passes
        /// 2cc gain first.
        /// </summary>
        public FittingSpectrum ConvertToTwoCCResponse(FittingSpectrum fittingSpectrum, FittingFormulaName fittingFormulaName, bool isNonAcousticInput = false, ISpectrumCalculation spectrumCalculation = null)
        {
            return ConvertToAcousticView(fittingSpectrum, CouplerMode.TwoCc, LevelUnit.dBSPL, fittingFormulaName, isNonAcousticInput, spectrumCalculation);
        }

        /// <summary>
        /// Targets TwoCc with LevelUnit.Gain.
        /// </summary>
        public FittingSpectrum ConvertToTwoCCGain(FittingSpectrum fittingSpectrum, FittingFormulaName fittingFormulaName, bool isNonAcousticInput = false, ISpectrumCalculation spectrumCalculation = null)
        {
            return ConvertToAcousticView(fittingSpectrum, CouplerMode.TwoCc, LevelUnit.Gain, fittingFormulaName, isNonAcousticInput, spectrumCalculation);
        }

        /// <summary>
        /// Dispatches on the source view to one of twelve converters, one per ordered pair of
        /// distinct views. Both the spectrum and its InputSpectrum are checked with ThrowIfNull up
        /// front, because the input spectrum is passed into every result and read by most
        /// converters. isNonAcousticInput removes the vent-path and microphone-location-effect
        /// terms where a converter uses them. _notifyingPatientData is passed as patientData, but
        /// the converters read patient data through the fields instead.
        /// </summary>
        public FittingSpectrum ConvertToAcousticView(FittingSpectrum sourceFittingSpectrum, CouplerMode targetCouplerMode, LevelUnit targetLevelUnit, FittingFormulaName fittingFormulaName, bool isNonAcousticInput = false, ISpectrumCalculation spectrumCalculation = null)
        {
            sourceFittingSpectrum.ThrowIfNull("sourceFittingSpectrum");
            sourceFittingSpectrum.InputSpectrum.ThrowIfNull("InputSpectrum");

            //Already in requested acoustic view.
            if (sourceFittingSpectrum.CouplerMode == targetCouplerMode && sourceFittingSpectrum.LevelUnit == targetLevelUnit)
            {
                return sourceFittingSpectrum;
            }

            //2cc SPL
            if (sourceFittingSpectrum.CouplerMode == CouplerMode.TwoCc && sourceFittingSpectrum.LevelUnit == LevelUnit.dBSPL)
            {
                // A same-coupler change needs no correction curves, only the input spectrum, so
                // this path takes neither formula nor patient data.
                if (targetCouplerMode == CouplerMode.TwoCc)
                {
                    return TwoCCResponseToTwoCCGain(sourceFittingSpectrum, spectrumCalculation);
                }

                // The target coupler must be RealEar here; a non-Gain unit means real-ear SPL.
                if (targetLevelUnit != LevelUnit.Gain)
                {
                    return TwoCCResponseToRealEarResponse(sourceFittingSpectrum, _notifyingPatientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
                }

                return TwoCCResponseToRealEarGain(sourceFittingSpectrum, _notifyingPatientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
            }

            //2cc Gain
            if (sourceFittingSpectrum.CouplerMode == CouplerMode.TwoCc && sourceFittingSpectrum.LevelUnit == LevelUnit.Gain)
            {
                if (targetCouplerMode == CouplerMode.TwoCc)
                {
                    return TwoCCGainToTwoCCResponse(sourceFittingSpectrum, spectrumCalculation);
                }

                if (targetLevelUnit != LevelUnit.Gain)
                {
                    return TwoCCGainToRealEarResponse(sourceFittingSpectrum, _notifyingPatientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
                }

                return TwoCCGainToRealEarGain(sourceFittingSpectrum, _notifyingPatientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
            }

            //Real Ear Gain
            if (sourceFittingSpectrum.LevelUnit == LevelUnit.Gain)
            {
                // With the source already real-ear gain, a RealEar target can only be real-ear
                // SPL.
                if (targetCouplerMode == CouplerMode.RealEar)
                {
                    return RealEarGainToRealEarResponse(sourceFittingSpectrum, _notifyingPatientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
                }

                if (targetLevelUnit != LevelUnit.Gain)
                {
                    return RealEarGainToTwoCCResponse(sourceFittingSpectrum, _notifyingPatientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
                }

                return RealEarGainToTwoCCGain(sourceFittingSpectrum, _notifyingPatientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
            }

            //Real Ear SPL (Response)
            if (targetCouplerMode == CouplerMode.RealEar)
            {
                return RealEarResponseToRealEarGain(sourceFittingSpectrum, _notifyingPatientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
            }

            if (targetLevelUnit != LevelUnit.Gain)
            {
                return RealEarResponseToTwoCCResponse(sourceFittingSpectrum, _notifyingPatientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
            }

            return RealEarResponseToTwoCCGain(sourceFittingSpectrum, _notifyingPatientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
        }

        /// <summary>
        /// Builds a new Target from the given one and adds a converted spectrum for each input
        /// level category. Each conversion uses the target's own formula name, and
        /// isNonAcousticInput is always false here. When spectrumCalculations is given, it must
        /// contain every category key of target, because the dictionary indexer throws on a missing
        /// key.
        /// </summary>
        public ITarget ConvertTarget(ITarget target, CouplerMode targetCouplerMode, LevelUnit targetLevelUnit, IReadOnlyDictionary<InputLevelCategory, ISpectrumCalculation> spectrumCalculations = null)
        {
            var convertedTarget = new Target(target);

            foreach (var inputLevelCategory in target.Keys)
            {
                var spectrumCalculation = spectrumCalculations == null ? null : spectrumCalculations[inputLevelCategory];
                convertedTarget.Add(inputLevelCategory, ConvertToAcousticView(target[inputLevelCategory], targetCouplerMode, 
                                                      targetLevelUnit, target.FittingFormulaName, false, 
                                                      spectrumCalculation));
            }

            return convertedTarget;
        }

        /// <summary>
        /// Passing calculateOnlyUsingAverageData = true makes the residual cavity, insert RECD and
        /// vent-out terms skip the measured, modelled and auto-fit branches. It also drops the
        /// measured model error, leaving the provider's default curves.
        /// </summary>
        public Spectrum GetAverageRealEarCouplerDifferenceForHearingAid(SpectrumDefinition outputDefinition, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation = null)
        {
            return GetRealEarCouplerDifferenceForHearingAid(outputDefinition, fittingFormulaName, 
                                                             calculateOnlyUsingAverageData: true, 
                                                             spectrumCalculation: spectrumCalculation);
        }

        /// <summary>
        /// Always uses the Broadband100 definition and the AMO V2 data sources with the supplied
        /// version and index. It does so whether or not a V2 sub-feature is present or enabled, and
        /// records no calculation steps.
        /// </summary>
        public Spectrum GetTalnomexModeledRealEarCouplerDifferenceForHearingAid(int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            return GetAmoV2RealEarCouplerDifferenceForHearingAid(SpectrumDefinition.Broadband100, talnomexBasedAcousticModelingVersionNumber, talnomexBasedAcousticModelingIndex, null);
        }

        /// <summary>
        /// Average flag on: the insert RECD ignores AMO V2 and V3 data and uses a fresh
        /// FittingFormulaOptions rather than the injected one.
        /// </summary>
        public Spectrum GetAverageInsertRealEarCouplerDifference(SpectrumDefinition outputDefinition, FittingFormulaName fittingFormulaName)
        {
            return GetInsertRealEarCouplerDifference(fittingFormulaName, outputDefinition, true);
        }

        /// <summary>
        /// Non-average RECD: measured model error and the AMO sources apply when active.
        /// </summary>
        public Spectrum GetRealEarCouplerDifferenceForHearingAid(SpectrumDefinition outputDefinition, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation = null)
        {
            return GetRealEarCouplerDifferenceForHearingAid(outputDefinition, fittingFormulaName, false, spectrumCalculation);
        }

        /// <summary>
        /// Note the private overload takes the formula first and the definition second, the reverse
        /// of this public signature.
        /// </summary>
        public Spectrum GetInsertRealEarCouplerDifference(SpectrumDefinition outputDefinition, FittingFormulaName fittingFormulaName)
        {
            return GetInsertRealEarCouplerDifference(fittingFormulaName, outputDefinition);
        }

        /// <summary>
        /// Non-average REUG: measured auto-REM data or AMO V2 modelling win over provider data when
        /// active.
        /// </summary>
        public Spectrum GetRealEarUnaidedGain(SpectrumDefinition outputDefinition, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation = null)
        {
            return GetRealEarUnaidedGain(fittingFormulaName, outputDefinition, false);
        }

        /// <summary>
        /// Average REUG, also used by the formula-options handler to fill RealEarUnaidedGain.
        /// </summary>
        public Spectrum GetAverageRealEarUnaidedGain(SpectrumDefinition outputDefinition, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation = null)
        {
            return GetRealEarUnaidedGain(fittingFormulaName, outputDefinition, true);
        }

        /// <summary>
        /// Picks the vent-in curve by priority: AMO V1 with measured data active, then AMO V2 with
        /// Talnomex modelling enabled, then AMO V3 with auto-fit data in use, then provider
        /// defaults. useAverageDataOnly skips straight to the defaults. The sub-feature is tested
        /// by interface type, so if one object implemented several of these interfaces, the
        /// earliest matching branch would win.
        /// </summary>
        public Spectrum GetVentIn(SpectrumDefinition outputDefinition, bool useAverageDataOnly = false)
        {
            Spectrum ventInSpectrum;

            // The AMO V1 path replaces the current acoustic options with those looked up from the
            // measured vent vector index.
            if (!useAverageDataOnly
             && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV1SubFeature amoV1
             && amoV1.IsMeasuredDataActive)
            {
                ventInSpectrum = GetAmoV1VentIn(outputDefinition, amoV1);
            }
            else if (!useAverageDataOnly
                  && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV2SubFeature amoV2
                  && amoV2.IsTalnomexBasedAcousticModelingEnabled)
            {
                ventInSpectrum = GetAmoV2VentIn(outputDefinition, 
                                                talnomexBasedAcousticModelingVersionNumber: amoV2.TalnomexBasedAcousticModelingVersionNumber, 
                                                talnomexBasedAcousticModelingIndex: amoV2.TalnomexBasedAcousticModelingIndex);
            }
            else if (!useAverageDataOnly
                  && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV3SubFeature amoV3
                  && amoV3.IsAutoFitDataInUse)
            {
                ventInSpectrum = _measuredRealEarDataFeature.VentInCorrection;
            }
            else
            {
                // Default path: the current modelling vent, earbud, earpiece (chosen by shell
                // code), RIC receiver and BTE connector, with modelling switched off (false, 0,
                // 0).
                ventInSpectrum = _acousticViewConversionDataProvider.GetVentIn(_acousticOptionsFeature.ModelingVent.GetModelingVent(), 
                                                                               _acousticOptionsFeature.Earbud.GetEarbud(), 
                                                                               _acousticOptionsFeature.Earpiece.GetEarpiece(_hearingAidConfiguration.ShellCode),
                                                                               _acousticOptionsFeature.RicReceiverType.GetRicReceiverType(), 
                                                                               _acousticOptionsFeature.BteConnector.GetBteConnector(), 
                                                                               _hearingAidConfiguration, false, 0, 0);
            }

            // A null outputDefinition skips this final interpolation, so the curve keeps whatever
            // definition the chosen source produced.
            if (outputDefinition != null)
            {
                return ventInSpectrum.AdaptWithInterpolation(outputDefinition);
            }
            else
            {
                return ventInSpectrum;
            }
        }

        /// <summary>
        /// Same source priority and null handling as GetVentIn, but for the vent-out curve. The
        /// RECD assembly below adds that curve as one of its terms.
        /// </summary>
        public Spectrum GetVentOut(SpectrumDefinition outputDefinition, bool useAverageDataOnly = false)
        {
            Spectrum ventOutSpectrum;

            if (!useAverageDataOnly
             && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV1SubFeature amoV1
             && amoV1.IsMeasuredDataActive)
            {
                ventOutSpectrum = GetAmoV1VentOut(outputDefinition, amoV1);
            }
            else if (!useAverageDataOnly
                  && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV2SubFeature amoV2
                  && amoV2.IsTalnomexBasedAcousticModelingEnabled)
            {
                ventOutSpectrum = GetAmoV2VentOut(outputDefinition, 
                                                  talnomexBasedAcousticModelingVersionNumber: amoV2.TalnomexBasedAcousticModelingVersionNumber,
                                                  talnomexBasedAcousticModelingIndex: amoV2.TalnomexBasedAcousticModelingIndex);
            }
            else if (!useAverageDataOnly
                  && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV3SubFeature amoV3
                  && amoV3.IsAutoFitDataInUse)
            {
                // The AMO V3 path uses the feature's VentOutCorrection unchanged before the
                // optional interpolation.
                ventOutSpectrum = _measuredRealEarDataFeature.VentOutCorrection;
            }
            else
            {
                ventOutSpectrum = _acousticViewConversionDataProvider.GetVentOut(
                                    _acousticOptionsFeature.ModelingVent.GetModelingVent(),
                                    _acousticOptionsFeature.Earbud.GetEarbud(),
                                    _acousticOptionsFeature.Earpiece.GetEarpiece(_hearingAidConfiguration.ShellCode),
                                    _acousticOptionsFeature.RicReceiverType.GetRicReceiverType(),
                                    _acousticOptionsFeature.BteConnector.GetBteConnector(),
                                    _hearingAidConfiguration, false, 0, 0);
            }

            if (outputDefinition != null)
            {
                return ventOutSpectrum.AdaptWithInterpolation(outputDefinition);
            }
            else
            {
                return ventOutSpectrum;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts one audiometric threshold to 2cc SPL. First the hearing level becomes
        /// insert-earphone SPL; then the hearing-aid RECD is subtracted, leaving the value a 2cc
        /// coupler would show. A null formula falls back to NAL-NL2. Example: if the conversion
        /// gives 60 dB SPL and the RECD at that frequency is 12 dB, the returned tone is 48 dB.
        /// </summary>
        public Tone ConvertHearingLossToTwoCCSPL(Tone hearingLoss, FittingFormulaName fittingFormula = null)
        {
            hearingLoss.ThrowIfNull("hearingLoss");

            var inputFittingFormula = fittingFormula ?? FittingFormulaName.NalNl2;

            var conversionSPL = AudiometerHearingLossToSoundPressureLevelConverter.FromHearingLossToSoundPressureLevelForInsertEarphones(hearingLoss.Frequency, hearingLoss.Level);

            // A one-frequency definition makes the RECD interpolate to exactly the tone's
            // frequency, so Tones.First() below is that single tone.
            var spectrumDefinition = new SpectrumDefinition(new[] { hearingLoss.Frequency });

            var twoCcSPL = new Spectrum(new[] { conversionSPL }, spectrumDefinition);

            var splTwoCC = twoCcSPL - GetAudiometerTransformFromRealEarToTwoCC(inputFittingFormula, spectrumDefinition);

            return splTwoCC.Tones.First();
        }

        /// <summary>
        /// Convert the real ear SPL curve gotten from 2CC-SPL plus the coupler transfer function, adapt them to the output definion.
        /// </summary>
        /// <param name="inputTwoCcSpl">the 2CC spl curve that is expected to get convert to real ear SPL for audiometer</param>
        /// <param name="outputDefinition">the definition in which the real ear SPL curve for audiometer is expected to be output to</param>
        /// <param name="fittingFormula">NAL1 or NAL2</param>
        /// <returns>the real ear SPL curve for audiometer</returns>
        public Spectrum ConvertTwoCCSPLToRealEarSplForAudiometer(Spectrum inputTwoCcSpl, SpectrumDefinition outputDefinition, FittingFormulaName fittingFormula = null)
        {
            // The reverse direction of ConvertHearingLossToTwoCCSPL for whole curves. The input is
            // first interpolated onto outputDefinition so that it and the RECD share frequencies
            // before they are added. Example: 48 dB 2cc SPL plus a 12 dB RECD gives 60 dB real-ear
            // SPL.
            inputTwoCcSpl.ThrowIfNull("inputTwoCcSpl");

            var inputFittingFormula = fittingFormula ?? FittingFormulaName.NalNl2;

            return inputTwoCcSpl.AdaptWithInterpolation(outputDefinition) + GetAudiometerTransformFromRealEarToTwoCC(inputFittingFormula, outputDefinition);
        }
        #endregion

        #region Target Convert Methods

        /// <summary>
        /// Full, non-average hearing-aid RECD with no calculation tracking, shared by the two
        /// audiometer conversions.
        /// </summary>
        private Spectrum GetAudiometerTransformFromRealEarToTwoCC(FittingFormulaName fittingFormulaName, SpectrumDefinition outputDefinition)
        {
            return GetRealEarCouplerDifferenceForHearingAid(outputDefinition, fittingFormulaName);
        }

        /// <summary>
        /// Real-ear insertion gain to 2cc gain. Adding REUG gives the total ear-level gain. For
        /// acoustic input, the vent-in leakage is then removed by power subtraction. Finally the
        /// RECD and, for acoustic input, the microphone location effect are subtracted. All curves
        /// are on the definition of the output spectrum taken at the source's bandwidth.
        /// </summary>
        private FittingSpectrum RealEarGainToTwoCCGain(FittingSpectrum fittingSpectrum, IPatientData patientData, bool isNonAcousticInput, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation)
        {
            var inputFittingSpectrum = fittingSpectrum.GetOutputSpectrum(fittingSpectrum.Bandwidth);
            var unaidedGainSpectrumCalculation = spectrumCalculation == null ? (ISpectrumCalculation)null : SpectrumCalculation.Create("Real Ear Unaided Gain");
            var spectrumDefinition = inputFittingSpectrum.Definition;
            var unaidedGainSpectrum = GetRealEarUnaidedGain(spectrumDefinition, fittingFormulaName, unaidedGainSpectrumCalculation);
            // REIG plus REUG: for example, 20 dB insertion gain plus 12 dB unaided gain gives 32
            // dB.
            var resultSpectrum = inputFittingSpectrum + unaidedGainSpectrum;

            // For acoustic input, sound also reaches the eardrum through the vent. The part the
            // device must supply is the total minus that leak, where the leak is vent-in plus
            // REUG.
            if (!isNonAcousticInput)
            {
                var ventInSpectrum = GetVentIn(spectrumDefinition) + unaidedGainSpectrum;
                var newDrivingPath = new List<double>(inputFittingSpectrum.Count);

                foreach (var frequency in inputFittingSpectrum.Frequencies)
                {
                    // Converts dB to linear power so the two paths can be subtracted as energies
                    // rather than as dB values.
                    var totalSifer = Math.Pow(10, resultSpectrum[frequency] / 10);
                    var ventSifer = Math.Pow(10, ventInSpectrum[frequency] / 10);

                    var modifiedSifer = totalSifer - ventSifer;

                    // if the driving path is dropping too fast, while keeping the spl_total the same, flatten the drop
                    if (modifiedSifer < 0.001)
                    {
                        modifiedSifer = ventSifer * 0.1;
                    }

                    // Back to dB. Example without the floor: total 20 dB (100) minus vent 10 dB
                    // (10) leaves 90, which is about 19.54 dB.
                    var drivingPath = 10 * Math.Log10(modifiedSifer);

                    newDrivingPath.Add(drivingPath);
                }

                resultSpectrum = new Spectrum(newDrivingPath, inputFittingSpectrum.Definition);
            }

            var recdCalculation = spectrumCalculation == null ? (ISpectrumCalculation)null : SpectrumCalculation.Create("Recd hearing aid");
            // RECD is subtracted because the 2cc coupler shows less level than the real ear by
            // this difference.
            var recd = GetRealEarCouplerDifferenceForHearingAid(inputFittingSpectrum.Definition, fittingFormulaName, recdCalculation);

            resultSpectrum -= recd;
            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculationWithResult("Subtract", recdCalculation, resultSpectrum);
            }

            // The microphone location effect applies only to acoustic input, so it is skipped when
            // isNonAcousticInput is true.
            if (!isNonAcousticInput)
            {
                var mle = GetMicrophoneLocationEffect(inputFittingSpectrum.Definition);

                resultSpectrum -= mle;
                if (spectrumCalculation != null)
                {
                    spectrumCalculation.TrackCalculation(mle, "MLE");
                }
            }

            if (spectrumCalculation != null)
            {
                spectrumCalculation.SetResult(resultSpectrum, "2cc SPL");
            }
            // The result is labelled TwoCc gain. The original input spectrum, input level and
            // stimulus type are carried over unchanged.
            return new FittingSpectrum(resultSpectrum, fittingSpectrum.InputSpectrum, fittingSpectrum.InputLevel, CouplerMode.TwoCc, fittingSpectrum.InputStimulusType, LevelUnit.Gain);
        }

        /// <summary>
        /// 2cc gain plus the input spectrum, interpolated onto the gain's definition, gives 2cc
        /// SPL. Example: 20 dB gain with a 65 dB input gives 85 dB. Static, since it needs no
        /// injected data.
        /// </summary>
        private static FittingSpectrum TwoCCGainToTwoCCResponse(FittingSpectrum fittingSpectrum, ISpectrumCalculation spectrumCalculation)
        {
            var inputFittingSpectrum = fittingSpectrum.GetOutputSpectrum(fittingSpectrum.Bandwidth);
            var adaptedInputSpectrum = fittingSpectrum.InputSpectrum.AdaptWithInterpolation(inputFittingSpectrum.Definition);
            var resultSpectrum = inputFittingSpectrum + adaptedInputSpectrum;

            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculationWithResult("2cc SPL", "Add", adaptedInputSpectrum, resultSpectrum);
            }

            return new FittingSpectrum(resultSpectrum, fittingSpectrum.InputSpectrum, fittingSpectrum.InputLevel, CouplerMode.TwoCc, fittingSpectrum.InputStimulusType, LevelUnit.dBSPL);
        }

        /// <summary>
        /// 2cc SPL plus RECD gives the aided-path real-ear SPL. For acoustic input, the direct path
        /// (vent-in plus REUG plus input, minus microphone location effect) is then power-summed
        /// with it. For non-acoustic input, the RECD-corrected curve is the result.
        /// </summary>
        private FittingSpectrum TwoCCResponseToRealEarResponse(FittingSpectrum fittingSpectrum, IPatientData patientData, bool isNonAcousticInput, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation)
        {
            var inputFittingSpectrum = fittingSpectrum.GetOutputSpectrum(fittingSpectrum.Bandwidth);
            var recdCalculation = spectrumCalculation == null ? (ISpectrumCalculation)null : SpectrumCalculation.Create("Recd hearing aid");
            var spectrumDefinition = inputFittingSpectrum.Definition;
            var recd = GetRealEarCouplerDifferenceForHearingAid(spectrumDefinition, fittingFormulaName, recdCalculation);
            var resultSpectrum = inputFittingSpectrum + recd;

            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculationWithResult("Add", recdCalculation, resultSpectrum);
            }

            // The direct path models sound that reaches the ear without amplification. It must be
            // on the same definition as the aided path for the per-frequency loop below.
            if (!isNonAcousticInput)
            {
                var inputSpectrum = fittingSpectrum.InputSpectrum.AdaptWithInterpolation(inputFittingSpectrum.Definition);
                var ventInSpectrum = GetVentIn(spectrumDefinition);
                var realEarUnaidedGainSpectrum = GetRealEarUnaidedGain(fittingFormulaName, spectrumDefinition);
                var micLocationEffectSpectrum = GetMicrophoneLocationEffect(inputFittingSpectrum.Definition);

                var ventInPlusRealEarUnaidedGainSpectrum = ventInSpectrum + realEarUnaidedGainSpectrum;
                var directPathSpectrum = ventInPlusRealEarUnaidedGainSpectrum + inputSpectrum;
                var directMinusMicLocationEffectPathSpectrum = directPathSpectrum - micLocationEffectSpectrum;

                if (spectrumCalculation != null)
                {
                    var directPathCalculation = SpectrumCalculation.Create("Direct path");
                    directPathCalculation.TrackCalculation(ventInSpectrum, "Vent in");
                    directPathCalculation.TrackCalculationWithResult("Real ear unaided gain", "Add", realEarUnaidedGainSpectrum, ventInPlusRealEarUnaidedGainSpectrum);
                    directPathCalculation.TrackCalculationWithResult("Input", "Add", inputSpectrum, directPathSpectrum);
                    directPathCalculation.TrackCalculationWithResult("Microphone Location Effect", "Subtract", micLocationEffectSpectrum, directMinusMicLocationEffectPathSpectrum);
                    spectrumCalculation.TrackCalculation(directPathCalculation);
                }

                var newItarget = new List<double>(inputFittingSpectrum.Count);
                // Power sum of the two paths. Example: 80 dB aided and 80 dB direct give 10^8 +
                // 10^8, which is 83.01 dB. If the direct path is 60 dB, the total stays about
                // 80.04 dB.
                foreach (var frequency in inputFittingSpectrum.Frequencies)
                {
                    var itarget = Math.Pow(10, resultSpectrum[frequency] / 10) + Math.Pow(10, directMinusMicLocationEffectPathSpectrum[frequency] / 10);
                    newItarget.Add(10 * Math.Log10(itarget));
                }

                resultSpectrum = new Spectrum(newItarget, inputFittingSpectrum.Definition);
                
                if (spectrumCalculation != null)
                {
                    spectrumCalculation.SetResult(resultSpectrum, "Real ear SPL");
                }
            }

            return new FittingSpectrum(resultSpectrum, fittingSpectrum.InputSpectrum, fittingSpectrum.InputLevel, CouplerMode.RealEar, fittingSpectrum.InputStimulusType, LevelUnit.dBSPL);
        }

        /// <summary>
        /// Real-ear SPL to insertion gain: subtract the input (less the microphone location effect
        /// for acoustic input), then subtract REUG. Example: 95 dB output, 65 dB input and 2 dB MLE
        /// give 63, so 95 - 63 = 32; minus 12 dB REUG leaves 20 dB. No power subtraction of the
        /// vent path happens in this direction.
        /// </summary>
        private FittingSpectrum RealEarResponseToRealEarGain(FittingSpectrum fittingSpectrum, IPatientData patientData, bool isNonAcousticInput, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation)
        {
            var inputFittingSpectrum = fittingSpectrum.GetOutputSpectrum(fittingSpectrum.Bandwidth);
            var spectrumDefinition = inputFittingSpectrum.Definition;
            var realEarUnaidedGainSpectrum = GetRealEarUnaidedGain(fittingFormulaName, spectrumDefinition, false);

            var processedInputSpectrum = isNonAcousticInput
                ? fittingSpectrum.InputSpectrum.AdaptWithInterpolation(spectrumDefinition)
                : fittingSpectrum.InputSpectrum.AdaptWithInterpolation(spectrumDefinition) - GetMicrophoneLocationEffect(spectrumDefinition);

            var resultSpectrum = inputFittingSpectrum - processedInputSpectrum;
            // The tracking below records the intermediate after removing the input and the final
            // result after removing REUG, in that order.
            var resultCalculation = resultSpectrum - realEarUnaidedGainSpectrum;

            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculationWithResult("Input", "Subtract", processedInputSpectrum, resultSpectrum);
                spectrumCalculation.TrackCalculationWithResult("Real ear unaided gain", "Subtract", realEarUnaidedGainSpectrum, resultCalculation);
            }

            return new FittingSpectrum(resultCalculation, fittingSpectrum.InputSpectrum, fittingSpectrum.InputLevel, CouplerMode.RealEar, fittingSpectrum.InputStimulusType, LevelUnit.Gain);
        }

        /// <summary>
        /// The exact reverse of RealEarResponseToRealEarGain. Using the earlier numbers, 20 dB gain
        /// plus 63 dB processed input plus 12 dB REUG gives 95 dB real-ear SPL.
        /// </summary>
        private FittingSpectrum RealEarGainToRealEarResponse(FittingSpectrum fittingSpectrum, IPatientData patientData, bool isNonAcousticInput, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation)
        {
            var inputFittingSpectrum = fittingSpectrum.GetOutputSpectrum(fittingSpectrum.Bandwidth);
            var spectrumDefinition = inputFittingSpectrum.Definition;
            var realEarUnaidedGainSpectrum = GetRealEarUnaidedGain(fittingFormulaName, spectrumDefinition, false);
            var processedInputSpectrum = fittingSpectrum.InputSpectrum.AdaptWithInterpolation(spectrumDefinition);

            if (!isNonAcousticInput)
            {
                processedInputSpectrum -= GetMicrophoneLocationEffect(spectrumDefinition);
            }

            var resultSpectrum = inputFittingSpectrum + processedInputSpectrum + realEarUnaidedGainSpectrum;

            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculation(realEarUnaidedGainSpectrum, "Real ear unaided gain");
                spectrumCalculation.TrackCalculation(processedInputSpectrum, "Input");
                spectrumCalculation.SetResult(resultSpectrum, "Real ear SPL");
            }

            return new FittingSpectrum(resultSpectrum, fittingSpectrum.InputSpectrum, fittingSpectrum.InputLevel, CouplerMode.RealEar, fittingSpectrum.InputStimulusType, LevelUnit.dBSPL);
        }

        /// <summary>
        /// Chains real-ear gain to 2cc gain to 2cc SPL. The same spectrumCalculation receives the
        /// entries of both steps in sequence.
        /// </summary>
        private FittingSpectrum RealEarGainToTwoCCResponse(FittingSpectrum fittingSpectrum, IPatientData patientData, bool isNonAcousticInput, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation)
        {
            return TwoCCGainToTwoCCResponse(RealEarGainToTwoCCGain(fittingSpectrum, patientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation), spectrumCalculation);
        }

        /// <summary>
        /// Chains real-ear SPL to real-ear gain to 2cc gain to 2cc SPL. The isNonAcousticInput flag
        /// applies at each step, so MLE handling stays consistent throughout.
        /// </summary>
        private FittingSpectrum RealEarResponseToTwoCCResponse(FittingSpectrum fittingSpectrum, IPatientData patientData, bool isNonAcousticInput, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation)
        {
            var gain = RealEarResponseToRealEarGain(fittingSpectrum, patientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
            return TwoCCGainToTwoCCResponse(RealEarGainToTwoCCGain(gain, patientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation), spectrumCalculation);
        }

        /// <summary>
        /// Real-ear SPL to real-ear gain to 2cc gain. Both steps write into one
        /// spectrumCalculation.
        /// </summary>
        private FittingSpectrum RealEarResponseToTwoCCGain(FittingSpectrum fittingSpectrum, IPatientData patientData, bool isNonAcousticInput, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation)
        {
            var gain = RealEarResponseToRealEarGain(fittingSpectrum, patientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
            return RealEarGainToTwoCCGain(gain, patientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
        }

        /// <summary>
        /// The inverse of TwoCCGainToTwoCCResponse: subtracts the adapted input from the 2cc SPL.
        /// Unlike the other converters, it records no calculation steps.
        /// </summary>
        private static FittingSpectrum TwoCCResponseToTwoCCGain(FittingSpectrum fittingSpectrum, ISpectrumCalculation spectrumCalculation)
        {
            var inputFittingSpectrum = fittingSpectrum.GetOutputSpectrum(fittingSpectrum.Bandwidth);
            var adaptedInputSpectrum = fittingSpectrum.InputSpectrum.AdaptWithInterpolation(inputFittingSpectrum.Definition);

            return new FittingSpectrum(inputFittingSpectrum - adaptedInputSpectrum, fittingSpectrum.InputSpectrum, fittingSpectrum.InputLevel, CouplerMode.TwoCc, fittingSpectrum.InputStimulusType, LevelUnit.Gain);
        }

        /// <summary>
        /// 2cc SPL to real-ear SPL to real-ear gain. The intermediate RealEar result feeds
        /// RealEarResponseToRealEarGain.
        /// </summary>
        private FittingSpectrum TwoCCResponseToRealEarGain(FittingSpectrum fittingSpectrum, IPatientData patientData, bool isNonAcousticInput, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation)
        {
            var response = TwoCCResponseToRealEarResponse(fittingSpectrum, patientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
            return RealEarResponseToRealEarGain(response, patientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
        }

        /// <summary>
        /// 2cc gain to 2cc SPL to real-ear SPL to real-ear gain. The first result is named gain but
        /// already holds 2cc SPL.
        /// </summary>
        private FittingSpectrum TwoCCGainToRealEarGain(FittingSpectrum fittingSpectrum, IPatientData patientData, bool isNonAcousticInput, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation)
        {
            var gain = TwoCCGainToTwoCCResponse(fittingSpectrum, spectrumCalculation);
            var response = TwoCCResponseToRealEarResponse(gain, patientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
            return RealEarResponseToRealEarGain(response, patientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
        }

        /// <summary>
        /// 2cc gain to 2cc SPL to real-ear SPL.
        /// </summary>
        private FittingSpectrum TwoCCGainToRealEarResponse(FittingSpectrum fittingSpectrum, IPatientData patientData, bool isNonAcousticInput, FittingFormulaName fittingFormulaName, ISpectrumCalculation spectrumCalculation)
        {
            var gain = TwoCCGainToTwoCCResponse(fittingSpectrum, spectrumCalculation);
            return TwoCCResponseToRealEarResponse(gain, patientData, isNonAcousticInput, fittingFormulaName, spectrumCalculation);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Provider curve based on the current fit depth and configuration. It has no measured or
        /// modelled override, so AMO state does not affect it.
        /// </summary>
        private Spectrum GetMicrophoneLocationEffect(SpectrumDefinition outputDefinition)
        {
            return _acousticViewConversionDataProvider.GetMicrophoneLocationEffect(_acousticOptionsFeature.GetFitDepth(), _hearingAidConfiguration).AdaptWithInterpolation(outputDefinition);
        }

        /// <summary>
        /// Has no AMO V1 branch: with V1 active, the residual cavity correction comes from the
        /// provider defaults. Otherwise the priority is AMO V2 modelling, then AMO V3 auto-fit
        /// data, then the defaults.
        /// </summary>
        private Spectrum GetResidualCavityCorrection(SpectrumDefinition outputDefinition, bool useAverageDataOnly = false)
        {
            Spectrum cavityCorrectionSpectrum;

            if (!useAverageDataOnly
             && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV2SubFeature amoV2
             && amoV2.IsTalnomexBasedAcousticModelingEnabled)
            {
                cavityCorrectionSpectrum = GetAmoV2ResidualCavityCorrection(outputDefinition, 
                                                                            talnomexBasedAcousticModelingVersionNumber: amoV2.TalnomexBasedAcousticModelingVersionNumber,
                                                                            talnomexBasedAcousticModelingIndex: amoV2.TalnomexBasedAcousticModelingIndex);
            } 
            else if (!useAverageDataOnly
                  && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV3SubFeature amoV3
                  && amoV3.IsAutoFitDataInUse)
            {
                cavityCorrectionSpectrum = _measuredRealEarDataFeature.ResidualCavityCorrection;
            }
            else
            {
                // This reads the BTE connector through _acousticOptionsFeature.GetBteConnector(),
                // while the vent lookups use BteConnector.GetBteConnector().
                cavityCorrectionSpectrum = _acousticViewConversionDataProvider.GetResidualCavityCorrection(_acousticOptionsFeature.GetFitDepth(), _acousticOptionsFeature.GetBteConnector(), _acousticOptionsFeature.RicReceiverType.GetRicReceiverType(), _hearingAidConfiguration, false, 0, 0);
            }

            return cavityCorrectionSpectrum.AdaptWithInterpolation(outputDefinition);
        }

        /// <summary>
        /// Insert RECD by priority: AMO V2 modelling, then AMO V3 measured insert RECD, then the
        /// provider. The provider call uses the fitting formula, the patient's birthdate and
        /// gender, and the ear mold canal lengths.
        /// </summary>
        private Spectrum GetInsertRealEarCouplerDifference(FittingFormulaName fittingFormula, SpectrumDefinition outputDefinition, bool useAverageDataOnly = false)
        {
            Spectrum insertRecdSpectrum;

            if (!useAverageDataOnly
             && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV2SubFeature amoV2
             && amoV2.IsTalnomexBasedAcousticModelingEnabled)
            {
                insertRecdSpectrum = GetAmoV2InsertRealEarCouplerDifference(outputDefinition, 
                                                                            talnomexBasedAcousticModelingVersionNumber: amoV2.TalnomexBasedAcousticModelingVersionNumber,
                                                                            talnomexBasedAcousticModelingIndex: amoV2.TalnomexBasedAcousticModelingIndex);
            }
            else if (!useAverageDataOnly
                  && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV3SubFeature amoV3
                  && amoV3.IsAutoFitDataInUse)
            {
                insertRecdSpectrum = _measuredRealEarDataFeature.RealEarCouplerDifferenceInsert;
            }
            else
            {
                // For average data, a new FittingFormulaOptions with null overrides replaces the
                // injected options. This keeps the canal lengths stored for the patient out of the
                // result.
                var earMoldCanalLengths = useAverageDataOnly
                                              ? new FittingFormulaOptions(serializableTypesOverride: null, spectrumDefinitionOverride: null)
                                              : _fittingFormulaOptions;
                
                insertRecdSpectrum = _acousticViewConversionDataProvider.GetInsertRealEarCouplerDifference(fittingFormula,
                                                                                                            _notifyingPatientData.Birthdate,
                                                                                                            _notifyingPatientData.Gender,
                                                                                                            _hearingAidConfiguration,
                                                                                                            _acousticOptionsFeature.GetBteConnector(),
                                                                                                            earMoldCanalLengths, false, 0, 0);
            }

            return insertRecdSpectrum.AdaptWithInterpolation(outputDefinition);
        }

        /// <summary>
        /// REUG by priority: measured auto-REM unaided gain, then AMO V2 modelling, then provider
        /// data from the configuration, formula, patient birthdate and gender. Measured REUG wins
        /// even when AMO V2 modelling is enabled. There is no V1 or V3 branch.
        /// </summary>
        private Spectrum GetRealEarUnaidedGain(FittingFormulaName fittingFormula, SpectrumDefinition outputDefinition, bool useAverageDataOnly = false)
        {
            Spectrum resultSpectrum;

            // The comparison with true turns a null sub-feature or null result from ?. into false,
            // so a missing feature falls through to the next branch.
            if (!useAverageDataOnly
             && _measuredRealEarDataFeature?.AutoRealEarMeasurementSubFeature?.UseMeasuredRealEarUnaidedGain == true)
            {
                resultSpectrum = _measuredRealEarDataFeature.AutoRealEarMeasurementSubFeature.MeasuredRealEarUnaidedGain;
            }
            else if (!useAverageDataOnly
                  && _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV2SubFeature amoV2
                  && amoV2.IsTalnomexBasedAcousticModelingEnabled)
            {
                resultSpectrum = GetAmoV2RealEarUnaidedGain(outputDefinition,
                                                            talnomexBasedAcousticModelingVersionNumber: amoV2.TalnomexBasedAcousticModelingVersionNumber,
                                                            talnomexBasedAcousticModelingIndex: amoV2.TalnomexBasedAcousticModelingIndex);
            }
            else
            {
                var earMoldCanalLengths = useAverageDataOnly
                                              ? new FittingFormulaOptions(serializableTypesOverride: null, spectrumDefinitionOverride: null)
                                              : _fittingFormulaOptions;

                resultSpectrum = _acousticViewConversionDataProvider.GetRealEarUnaidedGain(_hearingAidConfiguration,
                                                                                           fittingFormula,
                                                                                           _notifyingPatientData.Birthdate,
                                                                                           _notifyingPatientData.Gender,
                                                                                           earMoldCanalLengths, false, 0, 0);
            }

            return resultSpectrum.AdaptWithInterpolation(outputDefinition);
        }
        /// <summary>
        /// The HA1-to-HA2 coupler difference exists only for BTE shells. For other shells, a
        /// spectrum constructed from outputDefinition alone is returned instead of provider data.
        /// </summary>
        private Spectrum GetHa1ToHa2CouplerDifference(SpectrumDefinition outputDefinition)
        {
            // required condition for HA1 to HA2 difference curve
            if (_hearingAidConfiguration.ShellCode != ShellCode.BTE)
            {
                return new Spectrum(outputDefinition);
            }

            return _acousticViewConversionDataProvider.GetHearingAid1ToHearingAid2CouplerDifference(_hearingAidConfiguration, _acousticOptionsFeature.GetBteConnector()).AdaptWithInterpolation(outputDefinition);
        }

        #region AMO Methods

        /// <summary>
        /// Looks up modelling vent, earbud, RIC receiver and earpiece from the measured vent vector
        /// index for the current shell code, and uses them in place of the options. The BTE
        /// connector still comes from the current acoustic options.
        /// </summary>
        private Spectrum GetAmoV1VentOut(SpectrumDefinition outputDefinition, IAcousticModelOptimizationV1SubFeature amoV1SubFeature)
        {
            VentVector.LookupAcousticConfigurationForShellCode(amoV1SubFeature.MeasuredVentVectorIndex, _hearingAidConfiguration.ShellCode, out ModelingVent modelingVent,
                                                    out Earbud earbud, out RicReceiverType ricReceiverType, out Earpiece earpiece);

            var ventOutSpectrum = _acousticViewConversionDataProvider.GetVentOut(modelingVent,
                                                                                 earbud,
                                                                                 earpiece,
                                                                                 ricReceiverType,
                                                                                 _acousticOptionsFeature.BteConnector.GetBteConnector(),
                                                                                 _hearingAidConfiguration, false, 0, 0);
            return ventOutSpectrum.AdaptWithInterpolation(outputDefinition);
        }

        /// <summary>
        /// Vent-in counterpart of GetAmoV1VentOut, using the same vent vector lookup.
        /// </summary>
        private Spectrum GetAmoV1VentIn(SpectrumDefinition outputDefinition, IAcousticModelOptimizationV1SubFeature amoV1SubFeature)
        {
            VentVector.LookupAcousticConfigurationForShellCode(amoV1SubFeature.MeasuredVentVectorIndex, _hearingAidConfiguration.ShellCode, out ModelingVent modelingVent,
                                                     out Earbud earbud, out RicReceiverType ricReceiverType, out Earpiece earpiece);

            var ventInSpectrum = _acousticViewConversionDataProvider.GetVentIn(modelingVent,
                                                                               earbud,
                                                                               earpiece,
                                                                               ricReceiverType,
                                                                               _acousticOptionsFeature.BteConnector.GetBteConnector(),
                                                                               _hearingAidConfiguration, false, 0, 0);
            return ventInSpectrum.AdaptWithInterpolation(outputDefinition);
        }

        /// <summary>
        /// Same inputs as the default vent-in path, but with Talnomex-based modelling turned on and
        /// the given version and index.
        /// </summary>
        private Spectrum GetAmoV2VentIn(SpectrumDefinition outputDefinition, int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            var ventInSpectrum = _acousticViewConversionDataProvider.GetVentIn(_acousticOptionsFeature.ModelingVent.GetModelingVent(),
                                                                               _acousticOptionsFeature.Earbud.GetEarbud(),
                                                                               _acousticOptionsFeature.Earpiece.GetEarpiece(_hearingAidConfiguration.ShellCode),
                                                                               _acousticOptionsFeature.RicReceiverType.GetRicReceiverType(),
                                                                               _acousticOptionsFeature.BteConnector.GetBteConnector(),
                                                                               _hearingAidConfiguration,
                                                                               useTalnomexBasedAcousticModeling: true,
                                                                               talnomexBasedAcousticModelingVersionNumber: talnomexBasedAcousticModelingVersionNumber,
                                                                               talnomexBasedAcousticModelingIndex: talnomexBasedAcousticModelingIndex);
            return ventInSpectrum.AdaptWithInterpolation(outputDefinition);
        }

        /// <summary>
        /// Vent-out counterpart of GetAmoV2VentIn.
        /// </summary>
        private Spectrum GetAmoV2VentOut(SpectrumDefinition outputDefinition, int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            var ventOutSpectrum = _acousticViewConversionDataProvider.GetVentOut(_acousticOptionsFeature.ModelingVent.GetModelingVent(),
                                                                                 _acousticOptionsFeature.Earbud.GetEarbud(),
                                                                                 _acousticOptionsFeature.Earpiece.GetEarpiece(_hearingAidConfiguration.ShellCode),
                                                                                 _acousticOptionsFeature.RicReceiverType.GetRicReceiverType(),
                                                                                 _acousticOptionsFeature.BteConnector.GetBteConnector(),
                                                                                 _hearingAidConfiguration,
                                                                                 useTalnomexBasedAcousticModeling: true,
                                                                                 talnomexBasedAcousticModelingVersionNumber: talnomexBasedAcousticModelingVersionNumber,
                                                                                 talnomexBasedAcousticModelingIndex: talnomexBasedAcousticModelingIndex);

            return ventOutSpectrum.AdaptWithInterpolation(outputDefinition);
        }

        /// <summary>
        /// Passes FittingFormulaName.NotApplicable and the injected formula options, so the
        /// modelled REUG does not depend on the caller's formula.
        /// </summary>
        private Spectrum GetAmoV2RealEarUnaidedGain(SpectrumDefinition outputDefinition, int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            var resultSpectrum = _acousticViewConversionDataProvider.GetRealEarUnaidedGain(_hearingAidConfiguration,
                                                                                           FittingFormulaName.NotApplicable,
                                                                                           _notifyingPatientData.Birthdate,
                                                                                           _notifyingPatientData.Gender,
                                                                                           _fittingFormulaOptions,
                                                                                           true,
                                                                                           talnomexBasedAcousticModelingVersionNumber,
                                                                                           talnomexBasedAcousticModelingIndex);
            return resultSpectrum.AdaptWithInterpolation(outputDefinition);
        }

        /// <summary>
        /// Modelled residual cavity correction for the given version and index, from the current
        /// fit depth, BTE connector and receiver type.
        /// </summary>
        private Spectrum GetAmoV2ResidualCavityCorrection(SpectrumDefinition outputDefinition, int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            var cavityCorrectionSpectrum = _acousticViewConversionDataProvider.GetResidualCavityCorrection(_acousticOptionsFeature.GetFitDepth(),
                                                                                                           _acousticOptionsFeature.GetBteConnector(),
                                                                                                           _acousticOptionsFeature.RicReceiverType.GetRicReceiverType(),
                                                                                                           _hearingAidConfiguration,
                                                                                                           true,
                                                                                                           talnomexBasedAcousticModelingVersionNumber,
                                                                                                           talnomexBasedAcousticModelingIndex);
            return cavityCorrectionSpectrum.AdaptWithInterpolation(outputDefinition);
        }

        /// <summary>
        /// Modelled insert RECD; like the modelled REUG, it uses NotApplicable as the formula and
        /// the injected formula options.
        /// </summary>
        private Spectrum GetAmoV2InsertRealEarCouplerDifference(SpectrumDefinition outputDefinition, int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex)
        {
            var insertRecdSpectrum = _acousticViewConversionDataProvider.GetInsertRealEarCouplerDifference(FittingFormulaName.NotApplicable,
                                                                                                           _notifyingPatientData.Birthdate,
                                                                                                           _notifyingPatientData.Gender,
                                                                                                           _hearingAidConfiguration,
                                                                                                           _acousticOptionsFeature.GetBteConnector(),
                                                                                                           _fittingFormulaOptions,
                                                                                                           true,
                                                                                                           talnomexBasedAcousticModelingVersionNumber,
                                                                                                           talnomexBasedAcousticModelingIndex);
            return insertRecdSpectrum.AdaptWithInterpolation(outputDefinition);
        }

        #endregion

        #region Real Ear Coupler Difference Methods

        /// <summary>
        /// Gathers the RECD terms and hands them to the static summing overload. The average flag
        /// reaches residual cavity, insert RECD and vent out; the insert-to-mold transform and
        /// HA1-to-HA2 difference come from configuration only.
        /// </summary>
        private Spectrum GetRealEarCouplerDifferenceForHearingAid(SpectrumDefinition outputDefinition, FittingFormulaName fittingFormulaName, 
                                                                  bool calculateOnlyUsingAverageData, ISpectrumCalculation spectrumCalculation)
        {
            var hearingAidToTwoCcTransform = _acousticViewConversionDataProvider.GetInsertToMold(_hearingAidConfiguration)
                                                                                .AdaptWithInterpolation(outputDefinition);

            var residualCavityCorrection = GetResidualCavityCorrection(outputDefinition, calculateOnlyUsingAverageData);
            var hearingAid1ToHearingAid2CouplerDifference = GetHa1ToHa2CouplerDifference(outputDefinition);
            var realEarCouplerDifferenceInsert = GetInsertRealEarCouplerDifference(fittingFormulaName, outputDefinition, calculateOnlyUsingAverageData);
            var ventOut = GetVentOut(outputDefinition, calculateOnlyUsingAverageData);
            // Measured model error is added only when average data is not requested, the auto-REM
            // sub-feature opts in, and a model error is present. Otherwise it is null and skipped.
            var measuredModelError = calculateOnlyUsingAverageData
                                         ? null
                                         : _measuredRealEarDataFeature?.AutoRealEarMeasurementSubFeature?.UseMeasuredModelError == true
                                            && _measuredRealEarDataFeature.AutoRealEarMeasurementSubFeature.MeasuredModelError != null
                                               ? _measuredRealEarDataFeature.AutoRealEarMeasurementSubFeature.MeasuredModelError.AdaptWithInterpolation(outputDefinition)
                                               : (Spectrum)null;

            return GetRealEarCouplerDifferenceForHearingAid(outputDefinition, ventOut, residualCavityCorrection, realEarCouplerDifferenceInsert, 
                                                            hearingAidToTwoCcTransform, hearingAid1ToHearingAid2CouplerDifference, 
                                                            measuredModelError, spectrumCalculation);
        }

        /// <summary>
        /// Builds the RECD entirely from AMO V2 modelled sources for the given version and index,
        /// whatever the current sub-feature state, and never adds measured model error.
        /// </summary>
        private Spectrum GetAmoV2RealEarCouplerDifferenceForHearingAid(SpectrumDefinition outputDefinition, 
                                                                        int amoV2VersionNumber, int amoV2ModelingIndex,
                                                                        ISpectrumCalculation spectrumCalculation = null)
            {
            var hearingAid1ToHearingAid2CouplerDifference = GetHa1ToHa2CouplerDifference(outputDefinition);
            var hearingAidToTwoCcTransform = _acousticViewConversionDataProvider.GetInsertToMold(_hearingAidConfiguration)
                                                                               .AdaptWithInterpolation(outputDefinition);
            var residualCavityCorrection = GetAmoV2ResidualCavityCorrection(outputDefinition, amoV2VersionNumber, amoV2ModelingIndex);
            var realEarCouplerDifferenceInsert = GetAmoV2InsertRealEarCouplerDifference(outputDefinition, amoV2VersionNumber, amoV2ModelingIndex);
            var ventOut = GetAmoV2VentOut(outputDefinition, amoV2VersionNumber, amoV2ModelingIndex);

            return GetRealEarCouplerDifferenceForHearingAid(outputDefinition, ventOut, residualCavityCorrection, 
                                                            realEarCouplerDifferenceInsert, hearingAidToTwoCcTransform,
                                                            hearingAid1ToHearingAid2CouplerDifference,
                                                            measuredModelError: null, 
                                                            spectrumCalculation: spectrumCalculation);
        }

        /// <summary>
        ///  HA2 SPL/Recd_ha2 = Res_ha2 + Insert/Recd(ha2) + I.ha2/ HA2 SPL
        ///  Where Recd aka RECD refers to real ear to coupler difference.
        ///  HA1 SPL/Recd_ha1 = Vent.out + Res_ha1 + Insert/Recd(ha1) + I.ha1/ HA1 SPL
        ///  Where Recd aka RECD refers to real ear to coupler difference.
        /// </summary>
        private static Spectrum GetRealEarCouplerDifferenceForHearingAid(SpectrumDefinition outputDefinition, Spectrum ventOut,
                                                                            Spectrum residualCavityCorrection, 
                                                                            Spectrum realEarCouplerDifferenceInsert, 
                                                                            Spectrum insertToMold,
                                                                            Spectrum ha1ToHa2CouplerDifference,
                                                                            Spectrum measuredModelError,
                                                                            ISpectrumCalculation spectrumCalculation)
        {
            // Every term is re-interpolated onto outputDefinition, so callers may pass curves on
            // any definition. Terms that are already aligned are simply resampled onto the same
            // frequencies.
            ventOut = ventOut.AdaptWithInterpolation(outputDefinition);
            residualCavityCorrection = residualCavityCorrection.AdaptWithInterpolation(outputDefinition);
            realEarCouplerDifferenceInsert = realEarCouplerDifferenceInsert.AdaptWithInterpolation(outputDefinition);
            insertToMold = insertToMold.AdaptWithInterpolation(outputDefinition);
            ha1ToHa2CouplerDifference = ha1ToHa2CouplerDifference.AdaptWithInterpolation(outputDefinition);

            // Running sum in the order of the summary formula. Example at one frequency: insert
            // RECD 10 + insert-to-mold 2 = 12; + residual cavity 3 = 15; + vent out -1 = 14; +
            // HA1-to-HA2 0 = 14 dB.
            var insertRealEarCouplerDifference = realEarCouplerDifferenceInsert + insertToMold;
            var residualCavityCorrectionTotal = insertRealEarCouplerDifference + residualCavityCorrection;
            var ventOutTotal = residualCavityCorrectionTotal + ventOut;
            var ha1ToHa2CouplerDifferenceTotal = ventOutTotal + ha1ToHa2CouplerDifference;

            // Tracking entries are written after all sums are computed, but in summation order,
            // each with the running total it produced.
            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculation(realEarCouplerDifferenceInsert, "Insert RECD");
            }

            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculationWithResult("Insert to Mold", "Add", insertToMold, insertRealEarCouplerDifference);
            }

            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculationWithResult("Residual Cavity Correction", "Add", residualCavityCorrection, residualCavityCorrectionTotal);
            }

            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculationWithResult("Vent Out", "Add", ventOut, ventOutTotal);
            }
            
            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculationWithResult("HA1 to HA2 coupler difference", "Add", ha1ToHa2CouplerDifference, ha1ToHa2CouplerDifferenceTotal);
            }


            // The optional model error is added last. In the example above, a 1 dB model error
            // raises the 14 dB RECD to 15 dB.
            if (measuredModelError != null)
            {
                measuredModelError = measuredModelError.AdaptWithInterpolation(outputDefinition);
                ha1ToHa2CouplerDifferenceTotal += measuredModelError;

                if (spectrumCalculation != null)
                {
                    spectrumCalculation.TrackCalculationWithResult("Model error", "Add", measuredModelError, ha1ToHa2CouplerDifferenceTotal);
                }
            }

            return ha1ToHa2CouplerDifferenceTotal;
        }

        #endregion

        #endregion

        #region IDependencyResolutionListener Members

        /// <summary>
        /// Subscribes to deserialization completion once. The flag prevents a second handler if
        /// dependencies are resolved again, and a null notifier leaves the class unsubscribed.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (_deserializationNotifier != null && !_hasDeserializationNotifierBeenSubscribed)
            {
                _deserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;
                _hasDeserializationNotifierBeenSubscribed = true;
            }
        }

        /// <summary>
        /// Only the first completed deserialization hooks the formula-option change events. This
        /// keeps a later deserialization from adding duplicate handlers.
        /// </summary>
        private void OnDeserializationCompleted(object sender, EventArgs e)
        {
            if (!_hasOnDeserializationBeenCompletedAtLeastOnce)
            {
                _fittingFormulaOptions.RealEarCouplerDifferenceTypeChanged += FittingFormulaOptionsRealEarCouplerDifferenceTypeChanged;
                _fittingFormulaOptions.RealEarUnaidedGainTypeChanged += FittingFormulaOptionsRealEarUnaidedGainTypeChanged;
                // The handlers are run once immediately with a null sender, so any option already
                // set to Average gets its curve without waiting for a change event.
                FittingFormulaOptionsRealEarCouplerDifferenceTypeChanged(null, new EventArgs());
                FittingFormulaOptionsRealEarUnaidedGainTypeChanged(null, new EventArgs());
            }

            // Set on every completion, but it only matters the first time.
            _hasOnDeserializationBeenCompletedAtLeastOnce = true;
        }

        /// <summary>
        /// When REUG type is Average, stores the average REUG on the DSLv5 input definition, using
        /// the DSL i/o v5 rule formula. Other types leave the stored curve as it is.
        /// </summary>
        private void FittingFormulaOptionsRealEarUnaidedGainTypeChanged(object sender, EventArgs e)
        {
            if (_fittingFormulaOptions.RealEarUnaidedGainType == RealEarUnaidedGainType.Average)
            {
                _fittingFormulaOptions.RealEarUnaidedGain = GetAverageRealEarUnaidedGain(_fittingFormulaOptions.DSLv5InputSpectrumDefinition, FittingFormulaName.Dslio5Rule);
            }
        }

        /// <summary>
        /// When RECD type is Average, stores the average insert RECD on the same DSLv5 definition
        /// and formula. Other types keep the stored curve.
        /// </summary>
        private void FittingFormulaOptionsRealEarCouplerDifferenceTypeChanged(object sender, EventArgs e)
        {
            if (_fittingFormulaOptions.RealEarCouplerDifferenceType == RealEarCouplerDifferenceType.Average)
            {
                _fittingFormulaOptions.RealEarCouplerDifference = GetAverageInsertRealEarCouplerDifference(_fittingFormulaOptions.DSLv5InputSpectrumDefinition, FittingFormulaName.Dslio5Rule);
            }
        }

        #endregion

        #region IMatrixChangeListener Members
        /// <summary>
        /// Replaces the configuration used by every later conversion, which is why that field is
        /// not readonly. The new receiver argument is not stored.
        /// </summary>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            _hearingAidConfiguration = newHearingAidConfiguration;
        }
        #endregion

        #region Members

        /// <summary>
        /// Source of every default correction curve. This and the other readonly dependencies are
        /// never assigned in this class, so they are supplied from outside before use.
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticViewConversionDataProvider _acousticViewConversionDataProvider;

        /// <summary>
        /// Replaced by AfterMatrixChanged; its shell code also selects the earpiece, the
        /// vent-vector lookup and whether the HA1-to-HA2 difference applies.
        /// </summary>
        [NeedsDependency]
        private IHearingAidConfiguration _hearingAidConfiguration;

        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        /// <summary>
        /// Supplies birthdate and gender for the default and modelled REUG and insert RECD lookups.
        /// </summary>
        [NeedsDependency]
        private readonly INotifyingPatientData _notifyingPatientData;

        /// <summary>
        /// Read for ear mold canal lengths in non-average lookups. It is written by the two change
        /// handlers, which store average REUG and RECD curves into it.
        /// </summary>
        [NeedsDependency]
        private readonly IFittingFormulaOptions _fittingFormulaOptions;

        /// <summary>
        /// Marked Required = false, so it may be null. Each access is guarded by ?. or by a
        /// preceding pattern match or check, and with no feature present every source falls back to
        /// provider data.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        /// <summary>
        /// Checked for null in OnDependenciesResolved despite being a required dependency.
        /// </summary>
        [NeedsDependency]
        private readonly IDeserializationNotifier _deserializationNotifier;
        /// <summary>
        /// Set once the deserialization handler is attached, so the subscription happens only once.
        /// </summary>
        private bool _hasDeserializationNotifierBeenSubscribed;
        /// <summary>
        /// Gates the one-time hookup of the formula-option change handlers.
        /// </summary>
        private bool _hasOnDeserializationBeenCompletedAtLeastOnce;

        #endregion
    }
}
