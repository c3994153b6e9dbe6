using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.Commands
{
    /// <summary>
    /// Exposes a method for requesting that the discovery workflow is entered for a given side
    /// </summary>
    public interface IForceDeviceDiscoveryCommand
    {        
        /// <summary>
        /// Enters discovery for the given side and returns the device that was found.
        /// </summary>
        IProgrammableDevice ForceDeviceDiscovery(Side side);
    }
}
