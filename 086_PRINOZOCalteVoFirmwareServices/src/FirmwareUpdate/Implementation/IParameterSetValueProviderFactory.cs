/*
 * Declares two ways to obtain a parameter set value provider. One is synchronous and builds it
 * from a hearing aid configuration. The other is asynchronous and takes a flag for recovery from a
 * failed update, a common data path marked NotNull, and an optional device backup service.
 */
using JetBrains.Annotations;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Threading.Tasks;
using System;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    public interface IParameterSetValueProviderFactory
    {
        IParameterSetValueProvider CreateValueProvider( IHearingAidConfiguration hearingAidConfiguration);
        Task<IParameterSetValueProvider> CreateValueProviderAsync( bool isRecoveryFromFailedUpdate, [NotNull] ICommonDataPath commonDataPath, IDeviceBackupService deviceBackupService = null);
    }
}
