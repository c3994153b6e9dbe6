/*
 * Declares an asynchronous factory for IFirmwareImageConditions.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    public interface IFirmwareImageConditionsFactory
    {
        /// <summary>
        /// Combines the platform, the conditions defined by data, the condition definitions and a
        /// global asset data path into one conditions object; awaiting the task yields it.
        /// </summary>
        Task<IFirmwareImageConditions> CreateImageConditionsAsync(FirmwarePlatform platform, IReadOnlyList<Condition> dataDefinedConditions, IReadOnlyList<ConditionDefinition> conditionDefinitions, string globalFirmwareUpdateAssetDataPath);
    }
}
