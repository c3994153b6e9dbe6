/*
 * Declares a manufacturing data write keyed by a DeviceManufacturingDataIds value, with the
 * payload as a read-only byte list. The @ only escapes the name data. Neither the call nor the
 * built command returns a result.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteDeviceManufacturingDataV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteDeviceManufacturingDataAsync(
            DeviceManufacturingDataIds id,
            IReadOnlyList<byte> @data);

        IPiccoloCommand<INullResponse> CreateCommand(
            DeviceManufacturingDataIds id,
            IReadOnlyList<byte> @data);
    }
}
