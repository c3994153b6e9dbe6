/*
 * Declares an obsolete factory contract for an argument-free command returning script capabilities
 * as an ISet<int>, so no value repeats.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System.Collections.Generic;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetScriptCapabilitiesV1 instead.")]
    public interface IDeviceFirmwareUpgradeGetScriptCapabilitiesCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<ISet<int>> CreateCommand();
    }
}
