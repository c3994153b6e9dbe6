/*
 * Declares the separate steps of target matching, each acting on IMecoControls. They are tuning
 * passes that take a target and a real-ear model for soft, moderate and loud inputs, adjustments
 * of loud gains and maximum output, a reserve gain step, per-band gain limits and a whole music
 * MECO match.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// The steps a target-match algorithm is built from: coarse and fine tuning of the gains towards the target, maximum output, reserve gain and gain limits.
    /// </summary>
    public interface ITargetMatchFunctions
    {
        /// <summary>
        /// The tuning passes from here to FineTuneLoud share one signature: the controls they
        /// change, the target, the real-ear model and the channel configuration.
        /// </summary>
        void CoarseTuneAllGainsMatchModerate(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration);

        void FineTuneAllGainsMatchSoft(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration);

        void FineTuneSoftPullingModerateAndLoud(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration);

        void FineTuneModeratePullingSoftAndLoud(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration);

        void FineTuneSoft(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration);

        void FineTuneModerate(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration);

        void FineTuneLoud(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IChannelConfiguration channelConfiguration);

        /// <summary>
        /// This step and SetMaxOutputsToFullOnGain take no target or model, so they can depend only
        /// on the controls and the channel configuration.
        /// </summary>
        void AdjustLoudToAllowFullModerateRange(IMecoControls mecoControls, IChannelConfiguration channelConfiguration);

        /// <summary>
        /// Takes the volume control feature and the match purpose in addition to the controls and
        /// channel configuration.
        /// </summary>
        void SetupInstrumentForTargetMatching(IMecoControls mecoControls, IChannelConfiguration channelConfiguration, IVolumeControlFeature volumeControlFeature, TargetMatchPurpose targetMatchPurpose);

        void SetMaxOutputsToFullOnGain(IMecoControls mecoControls, IChannelConfiguration channelConfiguration);

        /// <summary>
        /// The only step that returns a result, a bool; the original reserve gain is passed in, and
        /// targetMatchSyncData may be left null.
        /// </summary>
        bool AdjustForReserveGain(IMecoControls mecoControls, IVolumeControlFeature volumeControlFeature, IVolumeControlTransactionAccess volumeControlTransactionAccess, IUserControlsFeature userControlsFeature, int originalReserveGain, IFittingConfigurationFeature fittingConfigurationFeature, EventHandler<ChangingReserveGainEventArgs> changingReserveGainEvent, TargetMatchSynchronizationData targetMatchSyncData = null);

        /// <summary>
        /// Needs no target; it draws on the hearing aid configuration, several features, the
        /// frequency translation flag and the electroacoustic model.
        /// </summary>
        void ApplyGainLimitsPerBand(IHearingAidConfiguration hearingAidConfiguration, IMecoControls mecoControls, IEnvironmentsFeature environmentsFeature, IAcousticOptionsFeature acousticOptionsFeature, bool isFrequencyTranslationTurnedOn, IVolumeControlFeature volumeControlFeature, IPatientInformationFeature patientInformationFeature, IFittingConfigurationFeature fittingConfigurationFeature, IElectroAcousticModel electroAcousticModel, IChannelConfiguration channelConfiguration);

        /// <summary>
        /// Unlike the other fine tuning passes, it also takes the electroacoustic model and the
        /// match purpose.
        /// </summary>
        void FineTuneMaxOutput(IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IElectroAcousticModel eaModel, IChannelConfiguration channelConfiguration, TargetMatchPurpose targetMatchPurpose);

        /// <summary>
        /// Takes the inputs of ApplyGainLimitsPerBand minus the patient and fitting configuration
        /// features, plus a target, the target generation service and the match purpose.
        /// </summary>
        void TargetMatchForMusicMeco(IHearingAidConfiguration hearingAidConfiguration, IMecoControls mecoControls, IEnvironmentsFeature environmentsFeature, IAcousticOptionsFeature acousticOptionsFeature, bool isFrequencyTranslationTurnedOn, IVolumeControlFeature volumeControlFeature, ITarget target, IChannelConfiguration channelConfiguration, ITargetGenerationService targetGenerationService, TargetMatchPurpose targetMatchPurpose, IElectroAcousticModel electroAcousticModel);
    }
}
