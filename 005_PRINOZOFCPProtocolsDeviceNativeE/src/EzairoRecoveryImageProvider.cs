namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading;

    public class EzairoRecoveryImageProvider : IRecoveryImageProvider
    {
        private readonly IObjectFileLoader _cfxFileLoader;

        /// <summary>
        /// Filled on first use. The lazy setup has no lock, so two threads may each build the map;
        /// both build the same contents.
        /// </summary>
        private static Dictionary<FirmwarePlatform, string> _fileNameMap;

        public EzairoRecoveryImageProvider(IObjectFileLoader cfxFileLoader)
        {
            this._cfxFileLoader = cfxFileLoader.ThrowIfNull(nameof(cfxFileLoader));
        }

        /// <summary>
        /// Gets the recovery image for the supplied platform form the supplied common data path.
        /// </summary>
        /// <param name="firmwarePlatform">The <see cref="FirmwarePlatform"/> for which to get the recovery image.</param>
        /// <param name="commonDataPath">
        /// An <see cref="ICommonDataPath"/> that provides the common data path for the supply
        /// of the recovery image.
        /// </param>
        /// <exception cref="NotSupportedException">No recovery image is available for the supplied platform.</exception>
        /// <returns>An <see cref="IObjectFile"/> representing the recovery image for the supplied <see cref="FirmwarePlatform"/>.</returns>
        public IObjectFile GetRecoveryImage(FirmwarePlatform firmwarePlatform, Common.ComponentFramework.Data.ICommonDataPath commonDataPath)
        {
            if (commonDataPath == null)
            {
                throw new ArgumentNullException(nameof(commonDataPath));
            }

            // The image is loaded from a ZenrovioDeviceRecovery folder under the common data path;
            // unmapped platforms throw NotSupportedException.
            string filePath = Path.Combine(commonDataPath.GetCommonDataPath(), "ZenrovioDeviceRecovery", GetFileName(firmwarePlatform));
            return this._cfxFileLoader.LoadObjectFile(filePath);
        }

        private static string GetFileName(FirmwarePlatform firmwarePlatform)
        {
            if (!FileNameMap.TryGetValue(firmwarePlatform, out string fileName))
            {
                throw new NotSupportedException(
                    "No recovery image is available for this platform: " + firmwarePlatform);
            }

            return fileName;
        }

        private static Dictionary<FirmwarePlatform, string> FileNameMap => _fileNameMap ??
            (_fileNameMap = new Dictionary<FirmwarePlatform, string>(6)
            {
                { FirmwarePlatform.Jaguar_471, "Galteto_SSI_001_000_006_000.o" },
                { FirmwarePlatform.Jaguar_472, "Galteto_SSI_001_000_008_000.o" },
                { FirmwarePlatform.Galteto, "Galteto_SSI_002_000_006_000.o" },
                { FirmwarePlatform.EosCoreAndroid, "Etna.o" },
                { FirmwarePlatform.EosCoreiOs, "SSI_4_200_0_1_cfx.o" },
                { FirmwarePlatform.TuringCore, "TuringSSI.o" }
            });
    }
}
