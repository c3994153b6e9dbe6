/*
 * Declares a provider that builds the firmware image for a given firmware version.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.Protocols.SSI.Wired;
using System.Collections.Generic;
using System.IO;
using System;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    public interface IFirmwareImageProvider
    {
        /// <summary>
        /// Takes the same parameters as the Bluetooth image provider but returns a plain
        /// IFirmwareImage; the data directory and global asset directory are passed separately.
        /// </summary>
        IFirmwareImage CreateFirmwareImage(string dataDirectory, string globalFirmwareUpdateAssetDataDirectory, FirmwareVersion firmwareVersion);
    }
}
