using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Interface for a target device connection.
    /// Open devices using the <see cref="IProgrammableDevice.Open()"/> method
    /// </summary>
    public interface IDeviceConnection : IPhysicalDeviceConnection, IHasDeviceAddress, IDisposable
    {
        /// <summary>
        /// Determine if this connection is currently connected
        /// </summary>
        /// <returns><see langword="true" /> if the device is connected</returns>
        bool IsConnected();

        /// <summary>
        /// Determine if this connection is currently connected
        /// </summary>
        /// <returns><see langword="true" /> if the device is connected</returns>
        Task<bool> IsConnectedAsync();

        /// <summary>
        /// Gives support for querying if the device is a Zenrovio hearing aid device. Performs an identify command to the device to determine this.
        /// </summary>
        /// <returns><see langword="true" /> if the device is a Zenrovio hearing aid device</returns>
        Task<bool> IsZenrovioAidAsync();

        /// <summary>
        /// A <see cref="DateTimeOffset"/> type value representing when the target device made a connection (e.g. in connections application layer)
        /// </summary>
        DateTimeOffset ConnectionStartTime { get; }
    }
}
