/*
 * Declares the entry point that runs a target match for one preset. It has two overloads that take
 * the same features, models, flags and synchronization data and differ in how the MECO settings
 * arrive.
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
    /// Matches the gains of a preset to its target.
    /// </summary>
    public interface ITargetMatchAlgorithm
    {
        /// <summary>
        /// Takes the MECO feature preset plus a separate IModelInputMecoPreset for maximum
        /// parameter values; the reserve gain event handler, the three flags and the
        /// synchronization data come last, in the same order as in the other overload.
        /// </summary>
        void PerformTargetMatch(IHearingAidConfiguration hearingAidConfiguration, IMecoFeaturePreset mecoPreset, ITarget target, IModelingResponseService realEarModel, IElectroAcousticModel eaModel, IChannelConfiguration channelConfiguration, ITargetGenerationService targetGenerationService, TargetMatchPurpose targetMatchPurpose, IVolumeControlFeature volumeControlFeature, IVolumeControlTransactionAccess volumeControlTransactionAccess, IUserControlsFeature userControlsFeature, IFittingConfigurationFeature fittingConfigurationFeature, IAcousticOptionsFeature acousticOptionsFeature, IEnvironmentsFeature environmentsFeature, IPatientInformationFeature patientInformationFeature, IModelInputMecoPreset mecoMaximumParameterValueAccess, EventHandler<ChangingReserveGainEventArgs> changingReserveGainEvent, bool isMusicTargetMatch, bool isFrequencyTranslationTurnedOn, bool isPiccolo, TargetMatchSynchronizationData synchronizationData);

        /// <summary>
        /// Works on an IMecoControls instead of a feature preset; apart from that, its parameters
        /// match the first overload except that no maximum-value access is passed.
        /// </summary>
        void PerformTargetMatch(IHearingAidConfiguration hearingAidConfiguration, IMecoControls mecoControls, ITarget target, IModelingResponseService realEarModel, IElectroAcousticModel eaModel, IChannelConfiguration channelConfiguration, ITargetGenerationService targetGenerationService, TargetMatchPurpose targetMatchPurpose, IVolumeControlFeature volumeControlFeature, IVolumeControlTransactionAccess volumeControlTransactionAccess, IUserControlsFeature userControlsFeature, IFittingConfigurationFeature fittingConfigurationFeature, IAcousticOptionsFeature acousticOptionsFeature, IEnvironmentsFeature environmentsFeature, IPatientInformationFeature patientInformationFeature, EventHandler<ChangingReserveGainEventArgs> changingReserveGainEvent, bool isMusicTargetMatch, bool isFrequencyTranslationTurnedOn, bool isPiccolo, TargetMatchSynchronizationData synchronizationData);
    }
}
