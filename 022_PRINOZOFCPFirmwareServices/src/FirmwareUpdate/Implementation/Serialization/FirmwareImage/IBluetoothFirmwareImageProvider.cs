/*
 * Declares a provider that builds the Bluetooth image set for a given firmware version.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.Protocols.SSI.Wired;
using System.Collections.Generic;
using System.IO;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    public interface IBluetoothFirmwareImageProvider
    {
        /// <summary>
        /// Takes a data directory and a separate global firmware update asset directory, plus the
        /// version. It returns IBluetoothFirmwareImages, which also serves as an IFirmwareImage.
        /// </summary>
        IBluetoothFirmwareImages CreateBluetoothFirmwareImages(string dataDirectory, string globalFirmwareUpdateAssetDataDirectory, FirmwareVersion firmwareVersion);
    }
}
