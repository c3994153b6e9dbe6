using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.ComPort
{
	public interface IBluegigaVirtualComPortFactory
	{
		/// <summary>
		/// Gets a list of available COM ports that are Bluegiga virtual COM ports.
		/// </summary>
		public IReadOnlyCollection<string> GetPresentBluegigaVirtualComPortNames();

		/// <summary>
		/// Create a Bluegiga COM port with the specified configuration, the specified path to the COM port's location (e.g. "COM14"
		/// or "/dev/ttyUSB0).
		/// </summary>
		public IVirtualComPort CreateBluegigaVirtualComPort(string portName, IComPortConfiguration? optionalConfiguration = null);
		/// <summary>
		/// Used whenever CreateBluegigaVirtualComPort is given no configuration.
		/// </summary>
		public IComPortConfiguration DefaultConfiguration { get; }
	}
}
