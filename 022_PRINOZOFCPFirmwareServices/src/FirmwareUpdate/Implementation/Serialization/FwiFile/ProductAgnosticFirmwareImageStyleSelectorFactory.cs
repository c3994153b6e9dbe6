/*
 * Factory counterpart that throws NotSupportedException for every path, so
 * CreateImageConditionsAsync fails before any conditions object exists.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile
{
    public class
        ProductAgnosticFirmwareImageStyleSelectorFactory : IFirmwareImageStyleSelectorFactory
    {
        public Task<IFirmwareImageStyleSelector> CreateFirmwareImageStyleSelectorAsync(
            string globalFirmwareUpdateAssetDataPath)
        {
            throw new NotSupportedException();
        }
    }
}
