/*
 * Factory contract whose parameterless CreateCommand builds a command whose result is a
 * SystemBatteryStatus value; it carries IHasCommandCode and IHasCapabilityBit too.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetBatteryStatusV1 instead.")]
    public interface ISystemReadBatteryStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<SystemBatteryStatus> CreateCommand();
    }
}
