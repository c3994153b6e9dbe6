/*
 * Declares an asynchronous factory that builds an image style selector from the global firmware
 * update asset data path.
 */
using System.Threading.Tasks;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    public interface IFirmwareImageStyleSelectorFactory
    {
        Task<IFirmwareImageStyleSelector> CreateFirmwareImageStyleSelectorAsync( string globalFirmwareUpdateAssetDataPath);
    }
}
