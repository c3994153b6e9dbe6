/*
 * Declares an obsolete factory contract for a command that sends one DfuRequestsV1 request type
 * and returns a DfuErrors result.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.RequestV1 instead.")]
    public interface IDeviceFirmwareUpgradeRequestOperationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<DfuErrors> CreateCommand(DfuRequestsV1     requestType);
    }
}
