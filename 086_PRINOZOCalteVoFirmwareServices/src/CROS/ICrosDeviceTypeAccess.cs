/*
 * Contract for reading the CROS device type and setting it asynchronously;
 * TrySetCrosDeviceTypeAsync reports success as a bool, and HasHardwareSupportAsync checks for
 * hardware support asynchronously.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.CalteVo.FirmwareServices.CROS
{
    public interface ICrosDeviceTypeAccess
    {
        CrosDeviceType GetCrosDeviceType();

        [Obsolete("Use TrySetCrosDeviceTypeAsync instead to avoid GetNFMIStatus call to aid.", false)]
        Task SetCrosDeviceTypeAsync(CrosDeviceType desiredCrosDeviceType);

        Task<bool> TrySetCrosDeviceTypeAsync(CrosDeviceType desiredCrosDeviceType);

        Task<bool> HasHardwareSupportAsync();
    }
}
