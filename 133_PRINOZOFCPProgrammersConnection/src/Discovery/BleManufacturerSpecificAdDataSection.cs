using System;
using PRINOZO.FCP.Programmers.Connection.Discovery;

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    /// <summary>
    /// Represents the advertising data for the manufacturer-specific advertising
    /// data type.
    /// </summary>
    public class BleManufacturerSpecificAdDataSection : BleAdvertisingData,
        IBleManufacturerSpecificAdDataSection
    {
        /// <summary>
        /// Gets the assigned company ID number associated with the manufacturer
        /// of the device whose advertisement is being parsed.
        /// </summary>
        public ushort CompanyId { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleManufacturerSpecificAdDataSection"/>
        /// class.
        /// </summary>
        /// <param name="advertisingData">The manufacturer-specific advertising
        ///     data.</param>
        /// <param name="companyId">The Bluetooth company ID associated with
        ///     the manufacturer.</param>
        /// <param name="wasExtendedAdvertisement">Indicates whether the
        ///     advertising data was received through an extended advertisement.
        ///     An explicit <c>false</c> value indicates that the advertising
        ///     data was received through a legacy advertisement.</param>
        /// <param name="firstByteOfDataIsAdDataLength">Indicates whether the
        /// first byte (index 0) of <paramref name="advertisingData"/> contains
        /// the length of the advertising data.</param>
        /// <remarks>
        /// The <paramref name="advertisingData"/> is expected to be a 2-byte
        /// company ID (including any appropriate byte-ordering (endianness)
        /// considerations) followed by the Bluetooth-SIG assigned number for
        /// manufacturer-specific advertising data.
        /// </remarks>
        public BleManufacturerSpecificAdDataSection(byte[] advertisingData,
                                                    ushort companyId,
                                                    bool? wasExtendedAdvertisement = null,
                                                    bool firstByteOfDataIsAdDataLength = false)
            : base(AdvertisingDataType.ManufacturerSpecificData, advertisingData,
                   wasExtendedAdvertisement)
        {
            // A failed check throws, so an instance never holds fewer bytes than the company ID
            // needs.
            if (!ValidateLength(advertisingData, firstByteOfDataIsAdDataLength))
            {
                // The message reports the actual array length that fell short of the requirement.
                throw new ArgumentOutOfRangeException(nameof(advertisingData),
                    "Expected more than " +
                    $"{advertisingData.Length} bytes for a manufacturer-specific ad data section.");
            }

            CompanyId = companyId;
        }
		
        /// <summary>
        /// Inlined because this runs once for every manufacturer-specific section that is parsed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static bool ValidateLength(byte[] advertisingData, bool firstByteOfDataIsAdDataLength)
        {
            // The company ID takes the first two bytes of the data.
            const int companyIdLength = 2;
            // When the flag is set, index 0 is read as a length, so the array must not be empty.
            // For example, data [3, a, b, c] needs at least 2 + 3 = 5 bytes.
            var adDataLengthOffset = firstByteOfDataIsAdDataLength ? advertisingData[0] : 0;

            return advertisingData.Length >= companyIdLength + adDataLengthOffset;
        }
    }
}
