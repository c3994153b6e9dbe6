using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Interface for wired and wireless devices on Zenrovio's proprietary Zenrovio Serial Interface (SSI)
    /// </summary>
    /// <seealso cref="Programmers.IPhysicalDeviceConnection" />
    /// <seealso cref="Programmers.IHasDeviceAddress" />
    public interface IProgrammableDevice : IPhysicalDeviceConnection, IHasDeviceAddress
    {
        /// <summary>
        /// Opens the programmable device.
        /// </summary>
        /// <returns>An instance of <see cref="IDeviceConnection" />.</returns>
        IDeviceConnection Open();

        /// <summary>
        /// Opens the device asynchronous.
        /// </summary>
        /// <exception cref="HiPro.HiProException" >May throw if connection cannot be opened due to lack of handles.</exception>
        /// <returns></returns>
        Task<IDeviceConnection> OpenAsync();
    }
}
