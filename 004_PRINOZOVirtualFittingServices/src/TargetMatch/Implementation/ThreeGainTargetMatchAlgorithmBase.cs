/*
 * Runs a three-gain target match. One public entry point casts a MECO preset to the controls
 * interface and forwards to the other. That overload prepares the instrument according to purpose
 * and music mode, then either hands off a music match or runs an iterative sequence. The sequence
 * coarse-tunes all gains, fine-tunes soft, moderate and loud gains in an order chosen by target
 * linearity and isPiccolo, optionally re-tunes after a reserve-gain adjustment, applies per-band
 * limits and finally tunes maximum output. Every step is a void call on the injected functions
 * object with the same IMecoControls, so results pass between steps only through shared state and
 * call order matters.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// It declares no abstract members, so a derived class needs only a constructor.
    /// </summary>
    public abstract class ThreeGainTargetMatchAlgorithmBase : ITargetMatchAlgorithm
    {
        /// <summary>
        /// Does every gain and output adjustment; this class only decides which operations run and
        /// in what order.
        /// </summary>
        private readonly ITargetMatchFunctions _targetMatchFunctions;

        protected ThreeGainTargetMatchAlgorithmBase(ITargetMatchFunctions targetMatchFunctions)
        {
            // Checked once here, at construction, instead of on the first target match.
            _targetMatchFunctions = targetMatchFunctions.ThrowIfNull(nameof(targetMatchFunctions));
        }

        public void PerformTargetMatch(
            IHearingAidConfiguration hearingAidConfiguration,
            IMecoFeaturePreset mecoPreset,
            ITarget target,
            IModelingResponseService realEarModel,
            IElectroAcousticModel eaModel,
            IChannelConfiguration channelConfiguration,
            ITargetGenerationService targetGenerationService,
            TargetMatchPurpose targetMatchPurpose,
            IVolumeControlFeature volumeControlFeature,
            IVolumeControlTransactionAccess volumeControlTransactionAccess,
            IUserControlsFeature userControlsFeature,
            IFittingConfigurationFeature fittingConfigurationFeature,
            IAcousticOptionsFeature acousticOptionsFeature,
            IEnvironmentsFeature environmentsFeature,
            IPatientInformationFeature patientInformationFeature,
            IModelInputMecoPreset mecoMaximumParameterValueAccess,
            EventHandler<ChangingReserveGainEventArgs> changingReserveGainEvent,
            bool isMusicTargetMatch,
            bool isFrequencyTranslationTurnedOn,
            bool isPiccolo,
            TargetMatchSynchronizationData synchronizationData)
        {
            // The explicit cast throws InvalidCastException when the preset does not also
            // implement IMecoControls.
            PerformTargetMatch(
                hearingAidConfiguration,
                (IMecoControls)mecoPreset,
                target,
                realEarModel,
                eaModel,
                channelConfiguration,
                targetGenerationService,
                targetMatchPurpose,
                volumeControlFeature,
                volumeControlTransactionAccess,
                userControlsFeature,
                fittingConfigurationFeature,
                acousticOptionsFeature,
                environmentsFeature,
                patientInformationFeature,
                changingReserveGainEvent,
                isMusicTargetMatch,
                isFrequencyTranslationTurnedOn,
                isPiccolo,
                synchronizationData);
        }

        public void PerformTargetMatch(
            IHearingAidConfiguration hearingAidConfiguration,
            IMecoControls mecoControls,
            ITarget target,
            IModelingResponseService realEarModel,
            IElectroAcousticModel eaModel,
            IChannelConfiguration channelConfiguration,
            ITargetGenerationService targetGenerationService,
            TargetMatchPurpose targetMatchPurpose,
            IVolumeControlFeature volumeControlFeature,
            IVolumeControlTransactionAccess volumeControlTransactionAccess,
            IUserControlsFeature userControlsFeature,
            IFittingConfigurationFeature fittingConfigurationFeature,
            IAcousticOptionsFeature acousticOptionsFeature,
            IEnvironmentsFeature environmentsFeature,
            IPatientInformationFeature patientInformationFeature,
            EventHandler<ChangingReserveGainEventArgs> changingReserveGainEvent,
            bool isMusicTargetMatch,
            bool isFrequencyTranslationTurnedOn,
            bool isPiccolo,
            TargetMatchSynchronizationData synchronizationData)
        {
            // Read before any setup call, so AdjustForReserveGain later compares against the
            // reserve gain as it was on entry, not as changed by setup or tuning.
            var originalReserveGain = volumeControlFeature.RemainingReserveGain;

            // Exactly one setup branch runs, and swap fit takes precedence over music. A swap-fit
            // music match therefore only resets max outputs and skips the max-output fine tune.
            // Every other non-music purpose gets the general setup.
            if (targetMatchPurpose == TargetMatchPurpose.TargetMatchDuringSwapFit)
            {
                _targetMatchFunctions.SetMaxOutputsToFullOnGain(mecoControls, channelConfiguration);
            }
            else if (isMusicTargetMatch) //only set max outputs for music instruments
            {
                _targetMatchFunctions.SetMaxOutputsToFullOnGain(mecoControls, channelConfiguration);
                _targetMatchFunctions.FineTuneMaxOutput(mecoControls, target, realEarModel, eaModel, channelConfiguration, targetMatchPurpose);
            }
            else
            {
                _targetMatchFunctions.SetupInstrumentForTargetMatching(mecoControls, channelConfiguration, volumeControlFeature, targetMatchPurpose);
            }

            // The music path skips the coarse and fine tuning, the reserve-gain handling and the
            // final max-output step of the iterative path.
            if (isMusicTargetMatch)
            {
                _targetMatchFunctions.TargetMatchForMusicMeco(
                    hearingAidConfiguration,
                    mecoControls,
                    environmentsFeature,
                    acousticOptionsFeature,
                    isFrequencyTranslationTurnedOn,
                    volumeControlFeature,
                    target,
                    channelConfiguration,
                    targetGenerationService,
                    targetMatchPurpose,
                    eaModel);
            }
            else
            {
                IterativeTargetMatch(
                    target,
                    targetMatchPurpose,
                    hearingAidConfiguration,
                    acousticOptionsFeature,
                    environmentsFeature,
                    fittingConfigurationFeature,
                    patientInformationFeature,
                    volumeControlFeature,
                    volumeControlTransactionAccess,
                    userControlsFeature,
                    mecoControls,
                    realEarModel,
                    eaModel,
                    channelConfiguration,
                    originalReserveGain,
                    changingReserveGainEvent,
                    isFrequencyTranslationTurnedOn,
                    isPiccolo,
                    synchronizationData);
            }
        }

        private void IterativeTargetMatch(
            ITarget target,
            TargetMatchPurpose targetMatchPurpose,
            IHearingAidConfiguration hearingAidConfiguration,
            IAcousticOptionsFeature acousticOptionsFeature,
            IEnvironmentsFeature environmentsFeature,
            IFittingConfigurationFeature fittingConfigurationFeature,
            IPatientInformationFeature patientInformationFeature,
            IVolumeControlFeature volumeControlFeature,
            IVolumeControlTransactionAccess volumeControlTransactionAccess,
            IUserControlsFeature userControlsFeature,
            IMecoControls mecoControls,
            IModelingResponseService realEarModel,
            IElectroAcousticModel eaModel,
            IChannelConfiguration channelConfiguration,
            int originalReserveGain,
            EventHandler<ChangingReserveGainEventArgs> changingReserveGainEvent,
            bool isFrequencyTranslationTurnedOn,
            bool isPiccolo,
            TargetMatchSynchronizationData syncData)
        {
            DumpStep("Before COARSE TUNE");
            // This coarse pass over all gains always runs first, and every fine-tuning branch
            // below starts from its result.
            _targetMatchFunctions.CoarseTuneAllGainsMatchModerate(
                mecoControls,
                target,
                realEarModel,
                channelConfiguration);

            DumpStep("After COARSE TUNE");

            // A linear target needs only a soft fine tune across all gains. Otherwise, isPiccolo
            // true picks the moderate-first order and false picks the soft-first order. The
            // trailing 1 only labels the dump markers as pass 1.
            if (target.IsLinear)
            {
                _targetMatchFunctions.FineTuneAllGainsMatchSoft(
                    mecoControls,
                    target,
                    realEarModel,
                    channelConfiguration);
            }
            else if (isPiccolo)
            {
                NonLinearFineTuningPrioritizingModerateTarget(target, mecoControls, realEarModel, channelConfiguration, 1);
            }
            else
            {
                NonLinearFineTuningPrioritizingSoftTarget(target, mecoControls, realEarModel, channelConfiguration, 1);
            }

            // Swap fit skips both the reserve-gain step and the per-band limits and goes straight
            // to the max-output check.
            if (targetMatchPurpose != TargetMatchPurpose.TargetMatchDuringSwapFit)
            {
                // The second fine-tuning pass, labelled 2, uses the same branch selection as the
                // first and runs only when this call returns true. The call receives the
                // entry-time reserve gain and the shared syncData.
                if (_targetMatchFunctions.AdjustForReserveGain(
                    mecoControls,
                    volumeControlFeature,
                    volumeControlTransactionAccess,
                    userControlsFeature,
                    originalReserveGain,
                    fittingConfigurationFeature,
                    changingReserveGainEvent,
                    syncData))
                {
                    DumpStep("After AdjustForReserveGain");

                    if (target.IsLinear)
                    {
                        _targetMatchFunctions.FineTuneAllGainsMatchSoft(
                            mecoControls,
                            target,
                            realEarModel,
                            channelConfiguration);
                    }
                    else if (isPiccolo)
                    {
                        NonLinearFineTuningPrioritizingModerateTarget(target, mecoControls, realEarModel, channelConfiguration, 2);
                    }
                    else
                    {
                        NonLinearFineTuningPrioritizingSoftTarget(target, mecoControls, realEarModel, channelConfiguration, 2);
                    }
                }

                // Runs whether or not reserve gain changed. No gain fine tuning follows these
                // limits; only the max-output step can run after them.
                _targetMatchFunctions.ApplyGainLimitsPerBand(
                    hearingAidConfiguration,
                    mecoControls,
                    environmentsFeature,
                    acousticOptionsFeature,
                    isFrequencyTranslationTurnedOn,
                    volumeControlFeature,
                    patientInformationFeature,
                    fittingConfigurationFeature,
                    eaModel,
                    channelConfiguration);
            }

            // Max output is tuned last for every purpose, swap fit included, unless the target's
            // fitting formula is Wfa.
            if (target.FittingFormulaName != FittingFormulaName.Wfa)
            {
                _targetMatchFunctions.FineTuneMaxOutput(
                    mecoControls,
                    target,
                    realEarModel,
                    eaModel,
                    channelConfiguration,
                    targetMatchPurpose);
            }
        }

        /// <summary>
        /// Moderate-first order: moderate (pulling soft and loud along), then soft, then loud, with
        /// a dump marker after each. matchIterationIndex is used only in those markers.
        /// </summary>
        private void NonLinearFineTuningPrioritizingModerateTarget(
            ITarget target,
            IMecoControls mecoControls,
            IModelingResponseService realEarModel,
            IChannelConfiguration channelConfiguration,
            int matchIterationIndex)
        {
            _targetMatchFunctions.FineTuneModeratePullingSoftAndLoud(
                mecoControls,
                target,
                realEarModel,
                channelConfiguration);

            DumpStep("After FineTuneModerate " + matchIterationIndex);

            _targetMatchFunctions.FineTuneSoft(
                    mecoControls,
                    target,
                    realEarModel,
                    channelConfiguration);

            DumpStep("After FineTuneSoft " + matchIterationIndex);

            _targetMatchFunctions.FineTuneLoud(
                mecoControls,
                target,
                realEarModel,
                channelConfiguration);

            DumpStep("After FineTuneLoud " + matchIterationIndex);
        }

        /// <summary>
        /// Soft-first order: soft (pulling moderate and loud along), then a loud adjustment, then
        /// moderate and loud fine tuning.
        /// </summary>
        private void NonLinearFineTuningPrioritizingSoftTarget(
            ITarget target,
            IMecoControls mecoControls,
            IModelingResponseService realEarModel,
            IChannelConfiguration channelConfiguration,
            int matchIterationIndex)
        {
            _targetMatchFunctions.FineTuneSoftPullingModerateAndLoud(
                mecoControls,
                target,
                realEarModel,
                channelConfiguration);

            DumpStep("After FineTuneSoft " + matchIterationIndex);

            // This step takes neither the target nor the real-ear model, so it changes loud gain
            // from the current control settings alone.
            _targetMatchFunctions.AdjustLoudToAllowFullModerateRange(
                mecoControls,
                channelConfiguration);

            DumpStep("After AdjustLoud " + matchIterationIndex);

            _targetMatchFunctions.FineTuneModerate(
                    mecoControls,
                    target,
                    realEarModel,
                    channelConfiguration);

            DumpStep("After FineTuneMod " + matchIterationIndex);

            _targetMatchFunctions.FineTuneLoud(
                mecoControls,
                target,
                realEarModel,
                channelConfiguration);

            DumpStep("After FineTuneLoud " + matchIterationIndex);
        }

        /// <summary>
        /// Static: writes a separator line only while the debug flag on TargetMatchFunctionsBase is
        /// set, into the file name that class supplies.
        /// </summary>
        private static void DumpStep(string step)
        {
            if (TargetMatchFunctionsBase._debugDumpingCurves)
            {
                // AppendAllText creates the file when it is missing and opens and closes it on
                // each call; each marker ends with CRLF.
                System.IO.File.AppendAllText(TargetMatchFunctionsBase.GetDumpCurveFileName(), "----- " + step + " -----" + "\r\n");
            }
        }
    }
}
