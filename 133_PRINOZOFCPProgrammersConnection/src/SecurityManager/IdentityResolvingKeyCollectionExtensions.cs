using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Provides extension methods for <see cref="IIdentityResolvingKeyCollection"/>.
    /// </summary>
    public static class IdentityResolvingKeyCollectionExtensions
    {
        /// <summary>
        /// Gets a flag indicating whether the IRK is either null, or set to the logical value zero (all bytes set to zero).
        /// </summary>
        public static bool GetIsIrkNullOrZero(this IIdentityResolvingKeyCollection? irk)
        {
            if (irk == null)
            {
                return true;
            }

            // A present key of sixteen zero bytes is treated the same as no key at all.
            return irk.SequenceEqual(IdentityResolvingKeyCollection.AllZeroIrk);
        }

        /// <summary>
        /// Returns the random address that can be resolved by the provided IRK. Used in commit protocol in Zenrovio only.
        /// </summary>
        public static DeviceAddress GetRandomAddressResolvedByThisIrkForUnitTests(this IIdentityResolvingKeyCollection irk, int randomSeed = 42)
        {
            // A fixed seed gives the same address for the same IRK on every run.
            var random = new Random(randomSeed);
            var encryptedNonce = new byte[16];
            var prand = new byte[3];

            void CreatePrandWithSanityCheckForMaxRandomnessLoops()
            {
                var failureCount = 0;
                int sum;

                do
                {
                    // This caps the loop at 100 retries so a broken generator cannot hang the
                    // caller.
                    if (++failureCount > 100)
                    {
                        throw new InvalidOperationException("Something is wrong with the random number generator; prand creation failed after 100 retries");
                    }

                    random.NextBytes(prand);
                    // Clearing bit 7 and setting bit 6 fixes the top two bits of prand[0] to 01.
                    prand[0] &= 0x7F;
                    prand[0] |= 0x40;

                    sum = prand[0] + prand[1] + prand[2];
                } while (sum == 64 || sum == 764);
            }
            CreatePrandWithSanityCheckForMaxRandomnessLoops();

            // The three prand bytes are placed in bytes 13 to 15 of the zero-padded 16-byte block.
            Array.Copy(prand, 0, encryptedNonce, 13, prand.Length);

            var aesEngine = new AesEngine();
            // AES-128 runs with the IRK as the key; this needs the 16-byte length the collection
            // enforces.
            aesEngine.Init(true, new KeyParameter(irk.ToArray()));

            var encrypted = new byte[aesEngine.GetBlockSize()];
            aesEngine.ProcessBlock(encryptedNonce, 0, encrypted, 0);

            var encryptedTruncatedTo3Bytes = encrypted.Skip(13).Take(3).ToArray();

            var resolvableAddress = new byte[6];
            // The result is prand in bytes 0 to 2, followed by the last three bytes of the cipher
            // output in bytes 3 to 5.
            Array.Copy(prand, resolvableAddress, 3);
            Array.Copy(encryptedTruncatedTo3Bytes, 0, resolvableAddress, 3, 3);

            return new DeviceAddress(resolvableAddress);
        }
    }
}
