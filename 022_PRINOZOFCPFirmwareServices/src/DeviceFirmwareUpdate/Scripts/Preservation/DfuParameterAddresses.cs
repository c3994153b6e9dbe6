using PRINOZO.Common.Parameters;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    // The DFU script addresses (context, group and parameter ids) that the shared AFS file and parameter migration
    // names: the manufacturer data area's context, MDA group and MDA parameter, and the System context's battery level
    // step size, as the program's own ids give them. The group that holds the step size is 0.

    internal enum Centaurus
    {
        MfgDataSet = (int)ContextId.Manufacturer,
        MfgSetId = (int)ZenrovioManufacturerDataAreaIndices.GroupIndex.Mda,
    }

    internal enum DfuMdaParId
    {
        Variation_Id = (int)ParameterId.ManufacturerDataArea,
    }

    internal enum DfuAddressingV1
    {
        DfuLogicalParameterSet = (int)ContextId.System,
    }

    internal enum DfuParSet
    {
        DfuParSetDigital = 0,
    }

    internal enum DfuDigParId
    {
        BatteryLevelStepSize = (int)ParameterId.BatteryLevelStepSize,
    }
}
