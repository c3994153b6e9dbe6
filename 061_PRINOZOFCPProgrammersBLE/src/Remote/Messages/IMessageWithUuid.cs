using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Messages
{
	/// <summary>
	/// A message that carries the UUID of a BLE service or characteristic.
	/// </summary>
	public interface IMessageWithUuid : IMessageBase
	{
		/// <summary>
		/// UUID of the service or characteristic the message targets.
		/// </summary>
		public Uuid Uuid { get; set; }
	}
}
