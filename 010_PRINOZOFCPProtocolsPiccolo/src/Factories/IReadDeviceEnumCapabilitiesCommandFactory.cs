/*
 * Builds a command that queries the device for the enumeration named by a definition id. Its
 * answer is an ISet of int values, so it holds no duplicates.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetEnumCapabilitiesV1 instead.")]
    public interface IReadDeviceEnumCapabilitiesCommandFactory :
        IHasCommandCode,
        IHasCapabilityBit
    {
        IPiccoloCommand<ISet<int>> CreateCommand(DeviceQueryableEnumerationDefinitionId enumerationDefinitionId);
    }
}
