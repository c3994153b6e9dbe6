/*
 * Factory contract for a parameterless command yielding a named tuple of an int Charge and a bool
 * KnownStatus returned alongside it.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetWiCrosTxBatteryStatusV1 instead.")]
    public interface ISystemReadWicrosTransmitterBatteryStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<(int Charge, bool KnownStatus)> CreateCommand();
    }
}
