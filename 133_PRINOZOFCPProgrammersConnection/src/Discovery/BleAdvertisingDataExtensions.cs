/*
 * Reads the two-byte Bluetooth company ID from manufacturer-specific advertising data, and
 * collects the distinct company IDs across many sections. A section already typed as
 * IBleManufacturerSpecificAdDataSection gives its stored CompanyId. Any other section must be of
 * the manufacturer-specific type and hold at least two bytes, whose first two are read as a
 * little-endian value.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    public static class BleAdvertisingDataExtensions
    {
        public static bool TryGetManufacturerDataCompanyId(this IBleAdvertisingData advertisement,
                                                           out ushort companyId)
        {
            // The out value stays 0 on every false return.
            companyId = 0;

            if (advertisement is IBleManufacturerSpecificAdDataSection msById)
            {
                companyId = msById.CompanyId;
                return true;
            }

            // A null advertisement makes the type comparison unequal, so it returns false here.
            if (advertisement?.AdvertisingDataType
                != AdvertisingDataType.ManufacturerSpecificData
                || advertisement?.AdvertisingData?.Count < 2)
                return false;

            var companyIdData = advertisement.AdvertisingData.AsArray();

            if (!BitConverter.IsLittleEndian)
            {
                // If the platform isn't little endian, we need to flip the bytes again.
                // The data at this point will be in little endian (smallest -> largest)
                // order, so reverse it to be in big endian (largest -> smallest) order.
                companyIdData = companyIdData.Take(2).ToArray();
                Array.Reverse(companyIdData);
            }

            // Example: data 0x34 0x12 0x99 gives 0x1234 on either byte order; bytes after the
            // first two are ignored.
            companyId = BitConverter.ToUInt16(companyIdData, 0);
            return true;
        }

        public static ushort[] GetAllManufacturerSpecificCompanyIds(
            this ICollection<IBleAdvertisingData> advertisements)
        {
            // Null or empty input returns an empty array.
            if (advertisements is not {Count: > 0})
                return Array.Empty<ushort>();

            // The set drops repeated IDs, and the returned order follows the HashSet rather than
            // the input.
            var allCompanyIds = new HashSet<ushort>();

            // A null entry fails the type test and then makes TryGetManufacturerDataCompanyId
            // return false, so it is skipped.
            foreach (var ad in advertisements)
            {
                if (ad is IBleManufacturerSpecificAdDataSection msById)
                    allCompanyIds.Add(msById.CompanyId);

                else if (ad.TryGetManufacturerDataCompanyId(out var companyId))
                    allCompanyIds.Add(companyId);
            }

            return allCompanyIds.ToArray();
        }
    }
}
