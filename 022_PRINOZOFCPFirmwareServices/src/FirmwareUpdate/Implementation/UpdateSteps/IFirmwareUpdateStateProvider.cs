/*
 * Declares a factory for the state that firmware update steps receive.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Factory;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.ParameterMapping;
using PRINOZO.FCP.Parameters;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IFirmwareUpdateStateProvider
    {
        /// <summary>
        /// Builds an IFirmwareUpdateState from the source and target versions and configuration
        /// versions, the target logical parameter interface version, the ILizardBrain configuration
        /// version and the parameter access configuration. It also takes two nullable ILizardBrain
        /// values for the active BLE application image and parameter section. The ILizardBrain
        /// itself is optional and defaults to null.
        /// </summary>
        IFirmwareUpdateState CreateState( FirmwareVersion sourceVersion, FirmwareVersion targetVersion, FirmwareConfigurationVersion sourceConfigurationVersion, FirmwareConfigurationVersion targetConfigurationVersion, ILogicalParameterInterfaceVersion targetLogicalParameterInterfaceVersion, FirmwareConfigurationVersion lizardBrainConfigurationVersion, IDigitalParameterAccessConfiguration parameterAccessConfiguration, int? lizardBrainActiveBleApplicationImage, int? lizardBrainActiveBleParameterSection, ILizardBrain? lizardBrain = null);
    }
}
