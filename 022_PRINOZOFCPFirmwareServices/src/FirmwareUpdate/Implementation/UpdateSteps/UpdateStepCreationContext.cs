/*
 * Bundles, as read-only properties, data paths, the protocol, source and target firmware and
 * configuration versions, parameter access, image providers, preserved data, step dependencies and
 * recovery flags. The constructor checks the required arguments through the ThrowIf helpers and
 * stores the rest as given. Readers can rely on the checked properties being set. They must
 * null-check LizardBrain, PostProcessorDataProvider, MainImagePreserverationData and
 * LizardBrainFirmwareImageProvider.
 */
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.SSI.Wired;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    /// Every property is get-only and set once in the constructor.
    /// </summary>
    public class UpdateStepCreationContext
    {
        /// <summary>
        /// Both paths are only checked for non-blank text; nothing here checks that they exist.
        /// </summary>
        public string ProtocolDataPath { get; }
        public string GlobalFirmwareUpdateDataPath { get; }
        public ILizardBrain LizardBrain { get; }
        public SsiProtocol FirmwareProtocol { get; }
        public FirmwareVersion TargetVersion { get; }
        public FirmwareVersion SourceVersion { get; }
        public bool IsFailureRecoverySupported { get; }
        public bool IsRecoveryFromFailedUpdate { get; }
        /// <summary>
        /// Holds the caller's collection reference itself, so later changes made through that
        /// reference remain visible here.
        /// </summary>
        public ICollection<object> StepDependencies { get; }
        public bool PreserveOriginalParameterValues { get; }
        public IPreservedData MainImagePreserverationData { get; }
        public IPreservedData SassiImagePreservationData { get; }
        public IFirmwareImageProvider TargetFirmwareImageProvider { get; }
        public IPostProcessorDataProvider PostProcessorDataProvider { get; }
        public FirmwareConfigurationVersion TargetConfigurationVersion { get; }
        public IDigitalParameterAccessAndConfiguration ParameterAccess { get; }
        public IBluetoothFirmwareImageProvider LizardBrainFirmwareImageProvider { get; }

        /// <summary>
        /// Parameters without defaults come first; the rest default to false or null.
        /// </summary>
        public UpdateStepCreationContext(
            string protocolDataPath, 
            string globalDataPath, 
            SsiProtocol protocol, 
            FirmwareVersion targetVersion, 
            FirmwareVersion sourceVersion,
            ICollection<object> stepDependencies, 
            IFirmwareImageProvider targetFirmwareImageProvider,
            IDigitalParameterAccessAndConfiguration parameterAccess,
            FirmwareConfigurationVersion targetConfigurationVersion,

            [CanBeNull] ILizardBrain lizardBrain = null,
            bool isFailureRecoverySupported = false, 
            bool isRecoveryFromFailedUpdate = false, 
            bool preserveOriginalParameterValues = false, 
            [CanBeNull] IPreservedData mainImagePreseverationData = null, 
            [CanBeNull] IPreservedData sassiImagePreservationData = null, 
            [CanBeNull] IPostProcessorDataProvider postProcessorDataProvider = null, 
            [CanBeNull]IBluetoothFirmwareImageProvider lizardBrainFirmwareImageProvider = null)
        {
            // These values, including the three flags, are stored without checks, so the
            // reference-typed ones may be null.
            this.LizardBrain = lizardBrain;
            this.PostProcessorDataProvider = postProcessorDataProvider;
            this.IsFailureRecoverySupported = isFailureRecoverySupported;
            this.IsRecoveryFromFailedUpdate = isRecoveryFromFailedUpdate;
            this.PreserveOriginalParameterValues = preserveOriginalParameterValues;
            this.LizardBrainFirmwareImageProvider = lizardBrainFirmwareImageProvider;
            this.MainImagePreserverationData = mainImagePreseverationData;
            // Each ThrowIfNull assignment stops construction on a null argument, so an instance
            // never has these properties null.
            this.SassiImagePreservationData = sassiImagePreservationData.ThrowIfNull(nameof(sassiImagePreservationData));
            this.FirmwareProtocol = protocol.ThrowIfNull(nameof(protocol));
            this.SourceVersion = sourceVersion.ThrowIfNull(nameof(sourceVersion));
            this.TargetVersion = targetVersion.ThrowIfNull(nameof(targetVersion));
            this.ParameterAccess = parameterAccess.ThrowIfNull(nameof(parameterAccess));
            this.StepDependencies = stepDependencies.ThrowIfNull(nameof(stepDependencies));
            // An empty or whitespace-only path fails construction.
            this.ProtocolDataPath = protocolDataPath.ThrowIfNullOrWhiteSpace(nameof(protocolDataPath));
            this.GlobalFirmwareUpdateDataPath = globalDataPath.ThrowIfNullOrWhiteSpace(nameof(globalDataPath));
            this.TargetConfigurationVersion = targetConfigurationVersion.ThrowIfNull(nameof(targetConfigurationVersion));
            this.TargetFirmwareImageProvider = targetFirmwareImageProvider.ThrowIfNull(nameof(targetFirmwareImageProvider));
        }
    }
}
