/*
 * Declares a loader that reads the FWI style to product circuit code map from the global firmware
 * update asset data directory.
 */
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap;
using System.Collections.Generic;
using System.IO;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap
{
    public interface IFwiStyleToCircuitCodeMapDataProvider
    {
        IFwiStyleToProductCircuitCodeMap Load(string globalFirmwareUpdateAssetDataDirectory);
    }
}
