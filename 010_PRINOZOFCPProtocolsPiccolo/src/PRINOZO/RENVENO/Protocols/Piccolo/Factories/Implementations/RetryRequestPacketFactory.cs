namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
	/// <summary>
	/// Builds the empty packet used to ask the peer to resend, carrying only a header.
	/// </summary>
	public class RetryRequestPacketFactory : IRetryRequestPacketFactory
	{
		#region Implementation of IRetryRequestPacketFactory

		/// <summary>
		///     Creates a new <see cref="Packet" /> for a retry request.
		/// </summary>
		/// <param name="errorCount">The current error count used to create the retry request flag in the header.</param>
		/// <returns>
		///     <see cref="Packet" />
		/// </returns>
		public Packet CreateRetryRequestPacket(int errorCount)
		{
			// Service id 0xFF and a zero length mark this as a control packet with no payload.
			var incomingServiceId = (PiccoloServiceType) (byte) 0xFF;
			var incomingLength = 0x00;
			var incomingPacketStart = true;
			// The retry flag follows the parity of errorCount: 1 and 3 set it, 0 and 2 clear it,
			// so consecutive retries alternate. A negative odd count leaves it clear, because the
			// remainder is then -1.
			var incomingRetryRequest = errorCount%2 == 1;
			var incomingIsResponse = false;
			var header = new PacketHeader(service: incomingServiceId, payloadSize: incomingLength,
			                              transportErrorOccurred: false,
			                              errorSequenceNumberIsOdd: incomingRetryRequest, isIncompleteMultiPacketTransmission: !incomingPacketStart);
			var data = new byte[0];

			return new Packet(header: header, payload: data);
		}

		#endregion
	}
}
