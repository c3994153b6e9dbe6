using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    /// <summary>
    /// The identity (side, serial number and wireless addresses) a simulated hearing aid is given.
    /// </summary>
    public interface ISimulationIdentityProvider
    {
        Side Side { get; }

        string SerialNumber { get; }

        int NfmiAddress { get; }

        DeviceAddress MacAddress { get; }
    }
}
