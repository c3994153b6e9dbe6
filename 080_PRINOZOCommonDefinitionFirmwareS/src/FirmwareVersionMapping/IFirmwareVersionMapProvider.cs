using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersionMapping
{
    /// <summary>
    /// Loads the map between firmware versions and the fitting configuration versions they carry.
    /// </summary>
    public interface IFirmwareVersionMapProvider
    {
        /// <summary>
        /// Returns null when no map is installed under the common data path.
        /// </summary>
        FirmwareVersionMap Load(ICommonDataPath commonDataPath);
    }
}
