using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    /// Class defining object file extensions.
    /// </summary>
    public static class ObjectFileExtensionMethods
    {
        /// <summary>
        /// Removes a boot address.
        /// </summary>
        /// <param name="objectFile">The object file.</param>
        /// <param name="deviceBootAddressRange">Boot address range to remove.</param>
        /// <returns>Boot address.</returns>
        public static uint RemoveBootAddress(this IObjectFile objectFile, AddressRange deviceBootAddressRange)
        {
            IEnumerable<AddressRange> range = new[] { deviceBootAddressRange };
            // The range is cut out of the EEPROM data and what was removed is read back as the
            // boot address bytes.
            var bootAddressSegment = objectFile.RemoveAddressRanges(MemoryIdentifier.Eeprom, range).Read(deviceBootAddressRange);

            // Null check for the case that the image has no data in the boot address range.
            return bootAddressSegment == null ? objectFile.EntryPoint.Value : bootAddressSegment.Data.ToUIntBigEndian();
        }
    }
}
