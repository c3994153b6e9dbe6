/*
 * Loads the firmware version map from a JSON file in the firmware update assets folder, and offers
 * one shared provider through Common.
 */
using System.IO;
using Newtonsoft.Json;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersionMapping
{
    /// <summary>
    /// Reads the map from FirmwareVersionMap.json in the firmware update assets folder.
    /// </summary>
    public class FirmwareVersionMapProvider : IFirmwareVersionMapProvider
    {
        public const string FileName = "FirmwareVersionMap.json";

        private static IFirmwareVersionMapProvider _common;

        /// <summary>
        /// LazyInit creates the shared provider on first access and returns the same one
        /// afterwards.
        /// </summary>
        public static IFirmwareVersionMapProvider Common => ThreadSafe.LazyInit(ref _common, () => new FirmwareVersionMapProvider());

        public FirmwareVersionMap Load(ICommonDataPath commonDataPath)
        {
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            var path = Path.Combine(commonDataPath.GetFirmwareUpdateAssetsPath(), FileName);
            // A missing file gives null rather than an exception, so callers must handle null. A
            // file that exists but holds malformed JSON makes JsonConvert throw.
            return File.Exists(path) ? JsonConvert.DeserializeObject<FirmwareVersionMap>(File.ReadAllText(path)) : null;
        }
    }
}
