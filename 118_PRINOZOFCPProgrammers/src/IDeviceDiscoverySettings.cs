using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Settings for a device discovery, stored by key; read them with GetSetting.
    /// </summary>
    public interface IDeviceDiscoverySettings : IDictionary<string, object>
    {
    }
}
