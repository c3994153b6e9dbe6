using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading
{
    /// <summary>
    /// Gives the firmware image that brings a device of a platform back when its own firmware does not run.
    /// </summary>
    public interface IRecoveryImageProvider
    {
        IObjectFile GetRecoveryImage(FirmwarePlatform firmwarePlatform, ICommonDataPath commonDataPath);
    }
}
