using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ProFit.Setup.Uninstall
{
    /// <summary>
    /// Root structure for the uninstall manifest.
    /// </summary>
    internal class UninstallManifest
    {
        /// <summary>
        /// Parent directory where the product packages are installed.
        /// </summary>
        [JsonPropertyName("installDirectory")]
        public string InstallDirectory { get; set; }

        /// <summary>
        /// List of MSI packages that need to be uninstalled
        /// </summary>
        [JsonPropertyName("msiPackages")]
        public List<MsiPackageEntry> MsiPackages { get; } = new List<MsiPackageEntry>();

        /// <summary>
        /// List of registry values to delete
        /// </summary>
        [JsonPropertyName("registryValueDeletions")]
        public List<RegistryValueDeletion> RegistryValueDeletions { get; } = new List<RegistryValueDeletion>();

        /// <summary>
        /// List of registry keys to delete
        /// </summary>
        [JsonPropertyName("registryKeyDeletions")]
        public List<RegistryKeyDeletion> RegistryKeyDeletions { get; } = new List<RegistryKeyDeletion>();

        /// <summary>
        /// List of shortcuts to remove from the taskbar
        /// </summary>
        [JsonPropertyName("pinnedShortcuts")]
        public List<string> PinnedShortcuts { get; } = new List<string>();
    }

    /// <summary>
    /// One MSI package listed in the manifest. Any property missing from the JSON stays null.
    /// </summary>
    internal class MsiPackageEntry
    {
        /// <summary>
        /// The install option key name
        /// </summary>
        [JsonPropertyName("installOptionName")]
        public string InstallOptionName { get; set; }

        /// <summary>
        /// The MSI product GUID from JSON manifest
        /// </summary>
        [JsonPropertyName("productGuid")]
        public string ProductGuid { get; set; }

        /// <summary>
        /// Full path to the cached MSI file
        /// </summary>
        [JsonPropertyName("cachedMsiPath")]
        public string CachedMsiPath { get; set; }
    }

    /// <summary>
    /// Names values to delete under a single key. Hive and View are spelled like RegistryHive and
    /// RegistryView member names. ValueNames has no initializer, so it is null when the JSON omits
    /// it.
    /// </summary>
    internal class RegistryValueDeletion
    {
        /// <summary>
        /// Registry hive: "LocalMachine", "CurrentUser"
        /// </summary>
        [JsonPropertyName("hive")]
        public string Hive { get; set; }

        /// <summary>
        /// Registry view: "Registry32", "Registry64", "Default"
        /// </summary>
        [JsonPropertyName("view")]
        public string View { get; set; }

        /// <summary>
        /// Registry subkey path
        /// </summary>
        [JsonPropertyName("subKey")]
        public string SubKey { get; set; }

        /// <summary>
        /// List of value names to delete from this registry key
        /// </summary>
        [JsonPropertyName("valueNames")]
        public List<string> ValueNames { get; set; }
    }

    /// <summary>
    /// One registry key to delete. DeleteTree is false when the JSON omits it, and then only the
    /// key itself is named for deletion.
    /// </summary>
    internal class RegistryKeyDeletion
    {
        /// <summary>
        /// Registry hive: "LocalMachine", "CurrentUser"
        /// </summary>
        [JsonPropertyName("hive")]
        public string Hive { get; set; }

        /// <summary>
        /// Registry view: "Registry32", "Registry64", "Default"
        /// </summary>
        [JsonPropertyName("view")]
        public string View { get; set; }

        /// <summary>
        /// Registry subkey path
        /// </summary>
        [JsonPropertyName("subKey")]
        public string SubKey { get; set; }

        /// <summary>
        /// true to recursively delete the whole subtree
        /// </summary>
        [JsonPropertyName("deleteTree")]
        public bool DeleteTree { get; set; }
    }
}
