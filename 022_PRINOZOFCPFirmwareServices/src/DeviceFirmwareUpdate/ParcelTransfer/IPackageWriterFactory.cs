/*
 * Supplies parcel writers for the application package and the parameter script package; both
 * optional arguments default to null.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    public interface IPackageWriterFactory : IHasPackageId, IHasPackageFormatVersion
    {
        IPackageParcelWriter GetApplicationPackageWriter(IDelayService delayService = null);
        IPackageParcelWriter GetParameterScriptPackageWriter(IParameterScriptPackageDataGenerator parameterScriptGenerator = null);
    }
}
