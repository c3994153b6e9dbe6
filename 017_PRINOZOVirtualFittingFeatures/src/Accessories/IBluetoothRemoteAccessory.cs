/*
 * Gives read and write access to the assigned remote accessory.
 */
namespace PRINOZO.VirtualFitting.Features.Accessories
{
	public interface IBluetoothRemoteAccessory
	{
		BluetoothRemoteAccessory BluetoothRemoteAccessory { get; set; }
	}
}
