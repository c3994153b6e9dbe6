/*
 * Contract for an immediate-response command that asynchronously reads the programmer's own device
 * address.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.System
{
	public interface IGetProgrammerDeviceAddressCommand : IBluegigaRequestWithImmediateResponse
	{
		public Task<DeviceAddress> ReadProgrammerDeviceAddressAsync();
	}
}
