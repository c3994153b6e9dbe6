using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.Central
{
	/// <summary>Factory interface for creating and managing NordicBLEDongle instances.</summary>
	public interface INordicBLEDongleFactory
	{
		#region Factory Methods

		/// <summary>Gets a <see cref="INordicBLEDongle"/> instance.</summary>
		/// <param name="transportLayer">The transport layer to use to communicate with the BLE Dongle.</param>
		/// <param name="comPort">The label to initially assign to the dongle.</param>
		/// <param name="securitySettings">A <see cref="ISecurityManagerParams"/> with which to initialize the dongle's <see cref="SecurityManagerParams"/>.</param>
		/// <returns>An initialized <see cref="INordicBLEDongle"/> instance.</returns>
		INordicBLEDongle GetNordicBLEDongle(INordicByteLayerComms transportLayer, string comPort, ISecurityManagerParams securitySettings = null);

		/// <summary>Gets a <see cref="INordicBLEDongle"/> instance.</summary>
		/// <param name="networkLayer">The physical/network layer to use to communicate with the BLE Dongle.</param>
		/// <param name="comPort">The (optional) label to initially assign to the dongle.</param>
		/// <param name="securitySettings">A <see cref="ISecurityManagerParams"/> with which to initialize the dongle's <see cref="SecurityManagerParams"/>.</param>
		/// <returns>A initialized <see cref="INordicBLEDongle"/> instance.</returns>
		INordicBLEDongle GetNordicBLEDongle(IInterfaceToProgrammer networkLayer, string comPort=null, ISecurityManagerParams securitySettings = null);

		#endregion
	}
}
