/*
 * Declares an obsolete async command that returns a named tuple: a battery voltage as an int in
 * millivolts, and an IsTxFlex boolean.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetWiCrosTxBatteryStatusV1 instead.")]
    public interface ISystemReadWicrosTransmitterBatteryStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<(int BatteryVoltageInMillivolts, bool IsTxFlex)> ReadWicrosTransmitterBatteryStatusAsync();
    }
}
