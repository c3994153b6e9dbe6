using System.IO.Ports;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial
{
	/// <summary>
	/// Describes com port signalling parameters.  Defaults for Bluegiga dongles are stored in the
	/// <see cref="BluegigaCommProperties"/> class.
	/// </summary>
	public interface IComPortConfiguration
	{
		/// <summary>
		/// Baud rate of serial
		/// </summary>
		public int BaudRate
		{
			// Must match the dongle's UART rate, otherwise received frames will be garbled.
			get;
		}
		
		/// <summary>
		/// Hardware mode for odd/even changes of bits
		/// </summary>
		public Parity Parity
		{
			// Must match the dongle's framing setting.
			get;
		}
		
		/// <summary>
		/// Bits of data per bytes sent over the hardware
		/// </summary>
		public int DataBits
		{
			// Number of data bits in each serial frame, which must match the dongle.
			get;
		}

		/// <summary>
		/// Read buffer of port stream
		/// </summary>
		public int ReadBufferSize
		{
			// Size in bytes of the receive buffer, which has to hold bursts of events.
			get;
		}
		
		/// <summary>
		/// Write buffer of port stream
		/// </summary>
		public int WriteBufferSize
		{
			// Size in bytes of the transmit buffer.
			get;
		}
		
		/// <summary>
		/// stop bits for serial
		/// </summary>
		public StopBits StopBits
		{
			// Must match the dongle's framing setting.
			get;
		}

		/// <summary>
		/// read timeout for the port stream
		/// </summary>
		public int ReadTimeoutInMilliseconds
		{
			// Timeout in milliseconds.
			get;
		}

		/// <summary>
		/// write timeout for the port stream
		/// </summary>
		public int WriteTimeoutInMilliseconds
		{
			// Timeout in milliseconds.
			get;
		}

		/// <summary>
		/// Enables winserial RTS/CTS handshaking
		/// </summary>
		public bool? EnableRequestToSendClearToSend
		{
			// Null leaves the port's handshake setting unchanged.
			get;
		}
	}
}
