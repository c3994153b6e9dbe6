using System.Collections.Generic;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
	/// <summary>
	/// Instances of this class are members of <see cref="IGetConnectedDeviceInformationMessage"/>.
	/// </summary>
	public interface IConnectedSingleDeviceInformation
	{
		/// <summary>
		/// MTU in bytes.
		/// </summary>
		public int MaximumTransmissionUnit { get; set; }
		/// <summary>
		/// Maps each service UUID to the UUIDs of its characteristics.
		/// </summary>
		public Dictionary<Uuid, IEnumerable<Uuid>> Services { get; set; }
	}
}
