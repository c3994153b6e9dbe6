using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    /// <summary>
    /// Extensions for package identification.
    /// </summary>
    public static class DeviceFirmwareUpdatePackageExtensions
    {
        /// <summary>
        /// Returns the package identifier for the specified firmware.
        /// </summary>
        /// <param name="package">The package for which to retrieve the identifier.</param>
        /// <param name="parcelLength">The length of parcels expected to be sent.</param>
        /// <returns>The firmware ID.</returns>
        public static int GetPackageIdForMaximumParcelLengthOf(
                this IDeviceFirmwareUpdatePackage package,
                FCP.Protocols.Piccolo.Generated.Dfu.ParcelDataByteLength parcelLength)
        {
            package.ThrowIfNull(nameof(package));

            using (SHA256 sha256 = SHA256.Create())
            {
                // The buffer holds 4 identifier bytes, 1 build type byte and 1 parcel length byte;
                // bytes 6 to 9 always stay zero but are still hashed.
                byte[] bytesToHash = new byte[10];
                // The identifier is written big-endian, so the hash input is the same on any host.
                Array.Copy(package.PackageIdentifier.ToBigEndianBytes(4), bytesToHash, 4);
                bytesToHash[4] = (byte)package.BuildType;
                if (parcelLength == FCP.Protocols.Piccolo.Generated.Dfu.ParcelDataByteLength.TwoFiftySix)
                {
                    // The length 256 does not fit in a byte and is encoded as 255.
                    bytesToHash[5] = (byte)(parcelLength - 1);
                }
                else
                {
                    // Other lengths are assumed to fit in a byte; a larger enum value would be cut
                    // down to its low byte.
                    bytesToHash[5] = (byte)parcelLength;
                }

                // Only the first 4 bytes of the digest become the id.
                byte[] hash = sha256.ComputeHash(bytesToHash).Take(4).ToArray();

                // Receiver endianness, which is little on all firmware that currently supports the SHA256.
                if (BitConverter.IsLittleEndian)
                {
                    // The bytes are reversed on little-endian hosts so that BitConverter reads the
                    // first digest byte as the most significant. For example, digest bytes 01 02
                    // 03 04 give 0x01020304.
                    Array.Reverse(hash);
                }

                return BitConverter.ToInt32(hash, 0);
            }
        }
    }
}
