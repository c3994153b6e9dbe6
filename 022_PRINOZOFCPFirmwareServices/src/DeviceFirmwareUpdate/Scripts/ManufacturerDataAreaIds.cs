using PRINOZO.Common.Parameters;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    /// <summary>
    /// The logical id of the context that holds the manufacturer data area: the "Manufacturer" context, which the
    /// MDA parameters (Mda) and the logical element access name.
    /// </summary>
    internal enum AfsName
    {
        ManufacturerDataArea = (int)ContextId.Manufacturer,
    }

    internal static class ZenrovioManufacturerDataAreaIndices
    {
        /// <summary>
        /// The logical id of the MDA group in its context, the one the firmware definition state builds the MDA
        /// elements for (FirmwareDefinitionStateFactory's MdaGroupId).
        /// </summary>
        internal enum GroupIndex : ushort
        {
            Mda = 85,
        }
    }
}
