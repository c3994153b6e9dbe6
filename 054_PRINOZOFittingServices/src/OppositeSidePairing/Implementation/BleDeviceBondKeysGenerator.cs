/*
 * Derives matching BLE bond keys for two devices from one source value each.
 * GetCombinedSourceValue orders the two ints high then low, writes each as 4 big-endian bytes and
 * hashes those 8 bytes with SHA-256, keeping the first 26 bytes. GenerateBondKeys then splits that
 * buffer into a 2-byte EDIV, a 16-byte LTK and an 8-byte Rand. Because the inputs are sorted
 * first, either argument order gives the same keys, so both devices can compute them on their own.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using AsyncEx = Nito.AsyncEx;

namespace PRINOZO.Fitting.Services.OppositeSidePairing.Implementation
{
    public static class BleDeviceBondKeysGenerator
    {
        private const int LTKSizeInBytes = 16;
        private const int EDIVSizeInBytes = 2;
        private const int RandSizeInBytes = 8;
        private const byte FWDefaultValue = 0xff;
        /// <summary>
        /// 2 + 16 + 8 = 26 bytes, which fits in the 32-byte SHA-256 digest that
        /// GetCombinedSourceValue trims.
        /// </summary>
        private const int TotalNumberOfBytesToGenerate = EDIVSizeInBytes + LTKSizeInBytes + RandSizeInBytes;

        public static IBleDeviceBondKeys GetEncodedBondKeys(int deviceOneSourceValue, int deviceTwoSourceValue)
        {
            return GenerateBondKeys(GetCombinedSourceValue(deviceOneSourceValue, deviceTwoSourceValue));
        }

        private static IBleDeviceBondKeys GenerateBondKeys(byte[] sourceBytes)
        {
            // BitConverter reads the first two bytes in the platform's byte order, not big-endian.
            var ediv = BitConverter.ToUInt16(sourceBytes.Take(EDIVSizeInBytes).ToArray(), 0);
            var ltk = sourceBytes.Skip(EDIVSizeInBytes).Take(LTKSizeInBytes).ToArray();
            // The first LTK byte never equals FWDefaultValue: a hash byte of 0xff becomes 0xfe,
            // and all other values pass through unchanged.
            if (ltk[0] == FWDefaultValue) ltk[0] = FWDefaultValue - 1;
            var rand = sourceBytes.Skip(EDIVSizeInBytes + LTKSizeInBytes).Take(RandSizeInBytes)
                .AsReadOnlyCollection();
            return new BleDeviceBondKeys(null, ltk, ediv, rand);
        }

        private static byte[] GetCombinedSourceValue(int deviceOneSourceValue, int deviceTwoSourceValue)
        {
            // Equal inputs make this false, so higher takes deviceTwo and lower takes deviceOne;
            // both hold the same value. For (5, 3) or (3, 5), higher is 5 and lower is 3, so the
            // hash input is identical.
            var twoSerialsNotInOrderOrEquals = deviceOneSourceValue > deviceTwoSourceValue;
            var higherValue = deviceOneSourceValue > deviceTwoSourceValue ? deviceOneSourceValue : deviceTwoSourceValue;
            var lowerValue = twoSerialsNotInOrderOrEquals ? deviceTwoSourceValue : deviceOneSourceValue;
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(higherValue.ToBigEndianBytes(4).Concat(lowerValue.ToBigEndianBytes(4)))
                    .Take(TotalNumberOfBytesToGenerate).ToArray();
            }
        }
    }
}
