/*
 * Declares pairing information as a wireless identity extended with an identity resolving key
 * collection and a CrosDeviceType value.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.Fitting.Services.OppositeSidePairing
{
    public interface IPairingInformation : IWirelessIdentity
    {
        IIdentityResolvingKeyCollection IdentityResolvingKey { get; }
        CrosDeviceType CrosDeviceType { get; }

    }
}
