/*
 * Chooses a firmware image style string for a product circuit code, given the list of defined
 * conditions.
 */
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using System.Collections.Generic;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    public interface IFirmwareImageStyleSelector
    {
        string GetFirmwareImageStyle(string productCircuitCode, IReadOnlyList<ConditionDefinition> definedConditions);
    }
}
