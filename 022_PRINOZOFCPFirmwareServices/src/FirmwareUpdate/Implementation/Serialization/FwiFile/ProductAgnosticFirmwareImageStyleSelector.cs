/*
 * Style selector used when no product-specific selection exists. Every call throws
 * NotSupportedException, so building conditions with this selector fails at the style step.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    public class
        ProductAgnosticFirmwareImageStyleSelector : IFirmwareImageStyleSelector
    {
        public string GetFirmwareImageStyle(string productCircuitCode,
            IReadOnlyList<ConditionDefinition> definedConditions)
        {
            throw new NotSupportedException();
        }
    }
}
