/*
 * Supplies the image key names used for lizard brain updates. Requests for images the lizard brain
 * cannot handle (the main Bluetooth image and its activation, the NFMI image, separate parameters
 * and the RSL10 LPDSP wedge) throw NotSupportedException without checking the platform. The
 * remaining methods first reject platforms below LizardBrain and then return fixed constants, so
 * results never vary between supported platforms.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    /// <inheritdoc cref="IFirmwareImageKeyProvider"/>
    public class LizardBrainFirmwareImageKeyProvider : IFirmwareImageKeyProvider
    {
        /// <summary>
        /// Shared instance, created lazily through ThreadSafe.LazyInit and stored in _common.
        /// </summary>
        public static IFirmwareImageKeyProvider Common => ThreadSafe.LazyInit(ref _common);
        private static LizardBrainFirmwareImageKeyProvider _common;

        /// <inheritdoc />
        public string GetBluetoothImageId(FirmwarePlatform platform)
        {
            // Throws for every platform, since no platform check is made.
            throw new NotSupportedException(FormattableString.Invariant($"The lizard brain cannot load the main Bluetooth application image."));
        }

        /// <inheritdoc />
        public string GetActiveImagePrefix(FirmwarePlatform platform)
        {
            // Validates the platform is associated with this image key provider
            ThrowIfNotSupported(platform);

            // Shared constant, identical for every supported platform.
            return CommonValues.ActiveImagePrefix;
        }

        /// <inheritdoc />
        public string GetActiveParametersPrefix(FirmwarePlatform platform)
        {
            // Validates the platform is associated with this image key provider
            ThrowIfNotSupported(platform);

            return CommonValues.ActiveParametersPrefix;
        }

        /// <inheritdoc />
        public string GetRecoveryBluetoothImageId(FirmwarePlatform platform)
        {
            // Validates the platform is associated with this image key provider
            ThrowIfNotSupported(platform);

            // Recovery always targets the second RSL10 image key.
            return BluetoothRecoveryKeyNames.Rsl10Image2;
        }

        /// <inheritdoc />
        public string GetApplicationActivationImageId(FirmwarePlatform platform)
        {
            // Validates the platform is associated with this image key provider
            ThrowIfNotSupported(platform);

            // The Ezairo DSP key is the one used to activate the application.
            return DspKeyNames.Ezairo;
        }

        /// <inheritdoc />
        public string GetNearFieldMagneticInductionImageId(FirmwarePlatform platform)
        {
            throw new NotSupportedException("The lizard brain cannot load the NFMI image.");
        }

        /// <inheritdoc />
        public IReadOnlyList<string> GetApplicationImageIds(FirmwarePlatform platform)
        {
            // Validates the platform is associated with this image key provider
            ThrowIfNotSupported(platform);

            // Returns two keys, application first and parameters second, so both images are
            // handled together.
            return new[] { DspKeyNames.Application, DspKeyNames.Parameters };
        }

        /// <inheritdoc />
        public string GetOverwriteableApplicationParametersImageId(FirmwarePlatform platform)
        {
            // Parameters go only inside the application image, so no separate key exists.
            throw new NotSupportedException("The lizard brain does not support writing parameters separately from the application image.");
        }

        /// <inheritdoc />
        public string GetRsl10LpDspWedgeImageId(FirmwarePlatform platform)
        {
            throw new NotSupportedException("The lizard brain does not use the RSL10 LPDSP Wedge Image.");
        }

        /// <inheritdoc />
        public IReadOnlyList<string> GetBluetoothActivationImageIds(FirmwarePlatform platform)
        {
            throw new NotSupportedException("The lizard brain cannot activate the main Bluetooth application image.");
        }

        /// <inheritdoc />
        public IReadOnlyList<string> GetRecoveryBluetoothActivationImageIds(FirmwarePlatform platform)
        {
            // Validates the platform is associated with this image key provider
            ThrowIfNotSupported(platform);

            // Returns three keys in this order: the image 2 boot record, activation of image 2,
            // and deactivation of image 1.
            return new[] { BluetoothRecoveryKeyNames.Rsl10Image2BootRecord, BluetoothRecoveryKeyNames.Rsl10Image2Activate, BluetoothRecoveryKeyNames.Rsl10Image1Deactivate };
        }

        private static void ThrowIfNotSupported(FirmwarePlatform platform)
        {
            // Any platform that IsAtLeast does not place at or above LizardBrain is rejected
            // before a key is returned.
            if (!platform.IsAtLeast(FirmwarePlatform.LizardBrain))
            {
                throw new NotSupportedException(FormattableString.Invariant($"The firmware platform {platform} does not support the {nameof(LizardBrainFirmwareImageProvider)} lizard brain image provider."));
            }
        }
    }
}
