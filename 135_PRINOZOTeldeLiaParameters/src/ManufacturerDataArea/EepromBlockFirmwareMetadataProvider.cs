/*
 * Describes an EEPROM block by name and size in bytes for firmware metadata, with a default size
 * when none is given. The interface method forwards to a single-argument overload.
 */
namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.ComponentFramework.Utils;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;

    public partial class EepromBlockFirmwareMetadataProvider : IFirmwareMetadataProvider
    {
        /// <summary>
        /// 65536 bytes, that is 64 KiB.
        /// </summary>
        private const uint DefaultSize = 65536u;

        private readonly ParameterIdentifier _eepromBlockName;

        private readonly uint _eepromSizeInBytes;

        public EepromBlockFirmwareMetadataProvider(
            ParameterIdentifier eepromBlockName,
            uint? eepromSizeInBytes = null)
        {
            // Only null is replaced, so _eepromSizeInBytes always has a value; an explicit 0 is
            // kept as is.
            eepromSizeInBytes = eepromSizeInBytes ?? DefaultSize;
            _eepromSizeInBytes = eepromSizeInBytes.Value;
            _eepromBlockName = eepromBlockName;
        }

        public FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger)
        {
            // The logger is not passed on.
            return GetFirmwareMetadata(firmwareConfig);
        }
    }
}
