/*
 * Declares an obsolete async command that writes one DeviceManufacturingDataElement, with its
 * content given as a read-only byte collection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.")]
    public interface ISystemWriteDeviceManufacturingDataCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement dataElement, IReadOnlyCollection<byte> data);
    }
}
