using PRINOZO.FCP.FirmwareControl;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.Interfaces
{
	/// <summary>
	/// This base interface is used to enable the wired or wireless connection.
	/// </summary>
	public interface IWiredDeviceModel : IDeviceModel
	{
		#region Methods

		/// <summary>
		/// Fills the model from the firmware control found during discovery, so discovery must have
		/// finished first.
		/// </summary>
		Task SetDeviceDataFromDiscoveryAsync(IFirmwareControl firmwareControl);

		#endregion
	}
}
