/*
 * Maps a FirmwarePlatform to the string identifiers used to look up each kind of firmware image,
 * and to prefixes for the active image and active parameters. Most lookups return one identifier
 * per platform. The application, Bluetooth activation and recovery Bluetooth activation lookups
 * return lists instead.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    public interface IFirmwareImageKeyProvider
    {
        string GetBluetoothImageId(FirmwarePlatform platform);
        /// <summary>
        /// This and the next lookup return prefixes, not whole image identifiers.
        /// </summary>
        string GetActiveImagePrefix(FirmwarePlatform platform);
        string GetActiveParametersPrefix(FirmwarePlatform platform);
        string GetRecoveryBluetoothImageId(FirmwarePlatform platform);
        string GetApplicationActivationImageId(FirmwarePlatform platform);
        string GetNearFieldMagneticInductionImageId(FirmwarePlatform platform);
        IReadOnlyList<string> GetApplicationImageIds(FirmwarePlatform platform);
        string GetOverwriteableApplicationParametersImageId(FirmwarePlatform platform);
        string GetRsl10LpDspWedgeImageId(FirmwarePlatform platform);
        IReadOnlyList<string> GetBluetoothActivationImageIds(FirmwarePlatform platform);
        IReadOnlyList<string> GetRecoveryBluetoothActivationImageIds(FirmwarePlatform platform);
    }
}
