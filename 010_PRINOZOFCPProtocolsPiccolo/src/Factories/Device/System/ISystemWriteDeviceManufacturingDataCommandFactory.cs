/*
 * Factory contract for a command taking a DeviceManufacturingDataElement and a read-only byte
 * collection, whose Count is known without enumerating it; the result is INullResponse.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.")]
    public interface ISystemWriteDeviceManufacturingDataCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(DeviceManufacturingDataElement dataElement, IReadOnlyCollection<byte> data);
    }
}
