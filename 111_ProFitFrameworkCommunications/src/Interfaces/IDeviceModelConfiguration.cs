/*
 * Holds the live device identity and the start-fitting aid. The identity is set either from a
 * start-fitting aid or from a programmable device plus a wireless identity.
 */
using PRINOZO.FCP.Programmers;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace ProFit.Framework.Communications.Interfaces;

public interface IDeviceModelConfiguration
{
    ILiveDeviceIdentity LiveDeviceIdentity { get; }

    IStartFittingAid StartFittingAid { get; }
    void SetLiveDeviceIdentity(IStartFittingAid startFittingAid);
    void SetLiveDeviceIdentity(IProgrammableDevice programmableDevice, IWirelessIdentity wirelessIdentity);
}
