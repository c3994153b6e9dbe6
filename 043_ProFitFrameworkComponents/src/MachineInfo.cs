using System;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Provides information about the machine executing the application.
    /// </summary>
    public static class MachineInfo
    {
        /// <summary>
        /// The Azurre tenant ID hash specific to Zenrovio.
        /// </summary>
        private const string ValidZenrovioTenantHash = "405d269ca94a91de864ceb14471762e596f569d67b3eb6aedc68d68a2992e118";
        
        /// <summary>
        /// Checks if the machine is a Zenrovio machine.
        /// </summary>
        /// <returns><see langword="true"/> if the machine is a Zenrovio machine; otherwise, <see langword="false"/>.</returns>
#pragma warning disable CA1416
        [SupportedOSPlatform("windows")]
        public static bool IsZenrovioMachine()
        {
            try
            {
                // A missing tenant ID hashes to null, which never matches, so the result is false.
                if (HashGuid(GetAzureTenantIdFromRegistry()) == ValidZenrovioTenantHash)
                {
                    // Even with a matching tenant, a machine name starting with "RT" in any case
                    // returns false.
                    if (Environment.MachineName.StartsWith("RT", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch { }
            return false;
        }
#pragma warning restore CA1416
        
        /// <summary>
        /// Gets the Azurre tenant ID from registry that was used to deploy the application.
        /// </summary>
        /// <returns>Azure tenant ID for this machine.</returns>
        [SupportedOSPlatform("windows")]
        private static Guid? GetAzureTenantIdFromRegistry()
        {
#pragma warning disable CA1416
            using (RegistryKey enrollmentsRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Enrollments"))
            {
                if (enrollmentsRegKey == null)
                    return null;

                // Returns the first enrollment subkey that holds a parseable tenant GUID; later
                // subkeys are not read.
                foreach (var subkeyName in enrollmentsRegKey.GetSubKeyNames())
                {
                    using (var subkey = enrollmentsRegKey.OpenSubKey(subkeyName))
                    {
                        if (subkey == null)
                            continue;
                        
                        var tenantId = subkey.GetValue("AADTenantID") as string;
                        if (!string.IsNullOrWhiteSpace(tenantId) && Guid.TryParse(tenantId, out var guid))
                            return guid;
                    }
                }
            }
            return null;
#pragma warning restore CA1416
        }
        
        /// <summary>
        /// Hashes a GUID using SHA256 and returns the hash as a lowercase hexadecimal string.
        /// </summary>
        /// <param name="guid">The GUID to hash.</param>
        /// <returns>Hex string of the GUID.</returns>
        private static string HashGuid(Guid? guid)
        {
            if (!guid.HasValue)
                return null;

            // Hashes the GUID's byte form, not its string form, so the stored hash must be built
            // the same way.
            var bytes = guid.Value.ToByteArray();
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(bytes);
                // Yields 64 lowercase hex characters with no separators, matching the stored
                // constant's format.
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
