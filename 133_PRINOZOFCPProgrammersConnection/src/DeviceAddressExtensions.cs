using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.Connection
{
    public static class DeviceAddressExtensions
    {
        /// <summary>
        /// Shifting the 48-bit address by 46 leaves its top two bits, which mark the random address
        /// sub-type.
        /// </summary>
        private const int MostSignificantByteShiftCount = 46;

        public const int ExpectedIrkLength = 16;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static BleDeviceAddressType GetSubTypeOfRandomAddress(this DeviceAddress deviceAddress)
        {
            return (BleDeviceAddressType) (byte) (deviceAddress.ToUInt64() >> MostSignificantByteShiftCount);
        }

        /// <summary>
        /// Determines whether the resolvable private address belongs to identity resolving key
        /// </summary>
        /// <remarks>
        ///     More information: Core Spec Version 5.2: Vol 3, Part H page 2, <see href="https://www.bluetooth.com/wp-content/uploads/Files/Specification/HTML/Core-52/out/en/security-manager/random-device-address.html#UUID-621d0a99-de92-b566-a506-d074614daeaa"/>.
        /// </remarks>
        /// <param name="resolvablePrivateAddress">Resolvable private address</param>
        /// <param name="identityResolvingKey">Identity resolving key</param>
        /// <returns>Flag indicating whether it belongs or not</returns>
        public static bool IsPrivateAddressKnownForKey(this DeviceAddress resolvablePrivateAddress, IIdentityResolvingKeyCollection identityResolvingKey)
        {
            return IsPrivateAddressKnownForKey(resolvablePrivateAddress, identityResolvingKey.AsReadOnlyCollection());
        }

        /// <summary>
        /// Determines whether the resolvable private address belongs to identity resolving key
        /// </summary>
        /// <remarks>
        ///     More information: Core Spec Version 5.2: Vol 3, Part H page 2, <see href="https://www.bluetooth.com/wp-content/uploads/Files/Specification/HTML/Core-52/out/en/security-manager/random-device-address.html#UUID-621d0a99-de92-b566-a506-d074614daeaa"/>.
        /// </remarks>
        /// <param name="resolvablePrivateAddress">Resolvable private address</param>
        /// <param name="identityResolvingKey">Identity resolving key</param>
        /// <returns>Flag indicating whether it belongs or not</returns>
        public static bool IsPrivateAddressKnownForKey(this DeviceAddress resolvablePrivateAddress, IReadOnlyCollection<byte> identityResolvingKey)
        {
            // The key must be exactly 16 bytes, one AES-128 key.
            identityResolvingKey.ThrowIfNull(nameof(identityResolvingKey));
            if (identityResolvingKey.Count() != ExpectedIrkLength)
            {
                throw new ArgumentOutOfRangeException(nameof(identityResolvingKey), "The provided IRK was not 16 bytes long.");
            }

            IBlockCipher aesEngine = new AesEngine();
            aesEngine.Init(true, new KeyParameter(identityResolvingKey.ToArray()));

            var prandTempBytes = new byte[aesEngine.GetBlockSize()];
            var resolvablePrivateAddressBytes = resolvablePrivateAddress.GetAddressBytes();

            // Places the three address bytes at index 0 to 2 into the last three bytes of an
            // otherwise zero block, forming the padded input for the cipher.
            Array.Copy(resolvablePrivateAddressBytes, 0, prandTempBytes, prandTempBytes.Length - 3, 3);

            var bufferOut = new byte[aesEngine.GetBlockSize()];
            // A single AES block encryption under the key; the address matches only if the last
            // three output bytes equal the address bytes at index 3 to 5.
            aesEngine.ProcessBlock(prandTempBytes, 0, bufferOut, 0);

            var hashPart = bufferOut.Skip(aesEngine.GetBlockSize() - 3).Take(3).ToArray();

            // Skip(3) assumes the address holds six bytes; only those past index 3 are compared,
            // so a longer array would never match.
            var matchingKnownPrivateAddress = resolvablePrivateAddressBytes.Skip(3).SequenceEqual(hashPart);

            return matchingKnownPrivateAddress;
        }
    }
}
