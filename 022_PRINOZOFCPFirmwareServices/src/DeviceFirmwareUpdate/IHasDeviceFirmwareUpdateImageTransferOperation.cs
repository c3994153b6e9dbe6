/*
 * Exposes the package being transferred and raises an event with each image transfer status
 * change.
 */
using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IHasDeviceFirmwareUpdateImageTransferOperation
    {
        IDeviceFirmwareUpdatePackage UpdatePackage { get; }
        event EventHandler<DeviceFirmwareUpdateImageTransferStatus> FirmwareUpdateProgressChanged;
    }
}
