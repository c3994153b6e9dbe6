/*
 * Maps each firmware platform to the fixed string keys that identify images and parameter sets in
 * firmware data, for the target device. A single shared instance is created on first access
 * through ThreadSafe.LazyInit. Lookups that depend on the platform either switch over the
 * supported platforms or require the platform to pass an IsAtLeast check. Unsupported platforms
 * throw NotSupportedException, and recovery activation keys are never available from this
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    public class TargetFirmwareImageKeyProvider : IFirmwareImageKeyProvider
    {
        private static TargetFirmwareImageKeyProvider _common;

        /// <summary>
        /// The shared instance is created on first access, and later accesses return the same
        /// object.
        /// </summary>
        public static IFirmwareImageKeyProvider Common => ThreadSafe.LazyInit(ref _common);

        public string GetBluetoothImageId(FirmwarePlatform platform)
        {
            // Each supported platform has its own key, except the last two cases, which share one.
            // Any platform that is not listed throws NotSupportedException, so a new platform
            // needs a case here and in each sibling switch.
            switch (platform)
            {
                case FirmwarePlatform.Haney:
                    return "cm3";
                case FirmwarePlatform.Lux:
                    return "bcm-cm3";
                case FirmwarePlatform.Cordelia:
                case FirmwarePlatform.Arwin:
                    return "rsl10Image1";
                default:
                    throw new NotSupportedException(Invariant($"The firmware platform {platform} is not supported."));
            }
        }

        public string GetActiveImagePrefix(FirmwarePlatform platform)
        {
            switch (platform)
            {
                case FirmwarePlatform.Haney:
                    return "cm3-in-use-image";
                case FirmwarePlatform.Lux:
                    return "bcm-cm3-in-use-image";
                case FirmwarePlatform.Cordelia:
                case FirmwarePlatform.Arwin:
                    return "ble-radio-in-use-image";
                default:
                    throw new NotSupportedException(Invariant($"The firmware platform {platform} is not supported."));
            }
        }

        public string GetActiveParametersPrefix(FirmwarePlatform platform)
        {
            switch (platform)
            {
                case FirmwarePlatform.Haney:
                    return "cm3-in-use-params";
                case FirmwarePlatform.Lux:
                    return "bcm-cm3-in-use-params";
                case FirmwarePlatform.Cordelia:
                case FirmwarePlatform.Arwin:
                    return "ble-radio-in-use-params";
                default:
                    throw new NotSupportedException(Invariant($"The firmware platform {platform} is not supported."));
            }
        }

        public string GetRecoveryBluetoothImageId(FirmwarePlatform platform)
        {
            // Platforms that fail this IsAtLeast check have no such image, and the call throws
            // instead of returning an empty key.
            if (!platform.IsAtLeast(FirmwarePlatform.Cordelia))
            {
                throw new NotSupportedException(Invariant($"The firmware platform {platform} does not have the recovery RSL10 image."));
            }

            return "rsl10FirstComponent";
        }

        public string GetApplicationActivationImageId(FirmwarePlatform platform)
        {
            if (!platform.IsAtLeast(FirmwarePlatform.Cordelia))
            {
                throw new NotSupportedException(Invariant($"The firmware platform {platform} does not support writing the boot pointer using a firmware image."));
            }

            return "ezairo-sda";
        }

        public string GetNearFieldMagneticInductionImageId(FirmwarePlatform platform)
        {
            if (!platform.IsAtLeast(FirmwarePlatform.Cordelia))
            {
                throw new NotSupportedException(Invariant($"The firmware platform {platform} does not support NFMI."));
            }

            return "nfmi";
        }

        [SuppressMessage("ReSharper", "CA1822", Justification = "Modifying this method might someday require platform parameter")]
        public IReadOnlyList<string> GetApplicationImageIds(FirmwarePlatform platform)
        {
            return new[]
            {
                "ezairo-application",
                "ezairo-parameters",
            };
        }

        [SuppressMessage("ReSharper", "CA1822", Justification = "Modifying this method might someday require platform parameter")]
        public string GetOverwriteableApplicationParametersImageId(FirmwarePlatform platform)
        {
            return "overwriteable-ezairo-parameters";
        }

        [SuppressMessage("ReSharper", "CA1822", Justification = "Modifying this method might someday require platform parameter")]
        public string GetRsl10LpDspWedgeImageId(FirmwarePlatform platform)
        {
            return "rsl10LpdspImage";
        }

        /// <summary>
        /// Returns an ordered list of keys per platform. The first two platform cases return two
        /// keys each, and the shared case returns three.
        /// </summary>
        public IReadOnlyList<string> GetBluetoothActivationImageIds(FirmwarePlatform platform)
        {
            switch (platform)
            {
                case FirmwarePlatform.Haney:
                    return new[]
                    {
                        "cm3-image-enable",
                        "cm3-image-disable",
                    };
                case FirmwarePlatform.Lux:
                    return new[]
                    {
                        "bcm-cm3-image-enable",
                        "bcm-cm3-image-disable",
                    };
                case FirmwarePlatform.Cordelia:
                case FirmwarePlatform.Arwin:
                    return new[]
                    {
                        "rsl10Image1BootRecord",
                        "activateImage",
                        "deactivateImage",
                    };
                default:
                    throw new NotSupportedException(Invariant($"The firmware platform {platform} is not supported."));
            }
        }

        public IReadOnlyList<string> GetRecoveryBluetoothActivationImageIds(FirmwarePlatform platform)
        {
            // Throws unconditionally, so callers must use a provider that writes recovery images
            // to get these keys.
            throw new NotSupportedException("Target images do not write recovery images.");
        }
    }
}
