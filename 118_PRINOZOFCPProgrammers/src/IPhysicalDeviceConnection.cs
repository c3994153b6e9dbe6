using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Represents a physical device connection.
    /// </summary>
    /// <seealso cref="IDeviceConnection" />
    public interface IPhysicalDeviceConnection : IHasDeviceAddress
    {
        /// <summary>
        /// Gets the connection <see cref="Side" />.
        /// </summary>
        /// <value>
        /// The <see cref="Side" /> representing the side of the ear the target device programming connection is on.
        /// </value>
        Side Side { get; }

        /// <summary>
        /// Determines if the device is wireless.
        /// </summary>
        /// <value><see langword="true" /> if [is wireless]; otherwise, <see langword="false" />.</value>
        bool IsWireless { get; }

        /// <summary>
        /// Gets the program device id (programmer id).
        /// </summary>
        /// <returns>The programmer device serial number</returns>
        IHasSerialNumber ProgrammerId { get; }

    }
}
