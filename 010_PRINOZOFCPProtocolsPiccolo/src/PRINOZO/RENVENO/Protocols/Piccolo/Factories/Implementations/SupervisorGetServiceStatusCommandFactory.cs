namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
	using System;
	using System.Collections.Generic;
	using Commands;
	using Commands.Implementations;
	using Common.ComponentFramework;
	using Common.Extensions.System;
	using Common.Logging;
	using Capabilities;
    using static System.FormattableString;

	[Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetServiceStatusV1 instead.", false)]
	public class SupervisorGetServiceStatusCommandFactory : ISupervisorGetServiceStatusCommandFactory
	{
		[NeedsDependency]
		private readonly ICategorizedLogger _logger;

		#region Implementation of IRequestServiceStatusCommandFactory

		/// <summary>
		///     The numeric code used to identify this command
		/// </summary>
		public byte CommandCode { get; } = 0x02;

		#endregion

		#region Implementation of IHasCapabilityBit

		/// <summary>
		///     The object will look for its capability bit in the "device capabilities under the supervisor service" response.
		/// </summary>
		public int CapabilityBitIndex { get; } = 2;

		#endregion

		#region Implementation of ISupervisorGetServiceStatusCommandFactory

		/// <summary>
		///     Creates a new command to get the status of the requested service.
		/// </summary>
		/// <returns>
		///     <see cref="IPiccoloCommand" />
		/// </returns>
		public IPiccoloCommand<PiccoloServiceStatus> CreateCommand(int serviceIdToQuery)
		{
			// Two bytes, the command code and the service id truncated to a byte, so id 0x102
			// would be sent as 0x02.
			var formattedCommand = new[] {CommandCode, (byte) serviceIdToQuery};
			_logger.Debug(() => Invariant($"Creating get service status supervisor command: {formattedCommand.ToHexString(" ")}."));
			return new ExtendedPacketizationPiccoloCommand<PiccoloServiceStatus>(
				PiccoloServiceType.Supervisor, formattedCommand, isProgrammingLockRequired: false, responseDecodingFunc: DecodeResponse);
		}

		#endregion

		/// <summary>
		/// Reply layout is a length byte followed by that many bytes; the first byte after the
		/// length is the status value.
		/// </summary>
		private PiccoloServiceStatus DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			var responseFromAidBytes = (IReadOnlyList<byte>) responseFromAid; //Making this easier to iterate through.
			var lengthByte = responseFromAidBytes[0];
			// A length of zero would leave no status byte to read, so it is rejected before any
			// indexing past the first byte.
			if (lengthByte < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(responseFromAid),
				                                      $"The aid returned an invalid length field in response to a command: {responseFromAid.ToHexString(" ")}");
			}
			// The length byte itself is counted too, so a length of 1 consumes two bytes: length
			// and status.
			var numberOfBytesToTake = lengthByte + 1;
			if (responseFromAidBytes.Count < numberOfBytesToTake)
			{
				throw new ArgumentOutOfRangeException(nameof(responseFromAid),
				                                      $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
			}
			// Only the declared length plus its prefix is consumed; any extra bytes after it are
			// left for the caller.
			remainingBytes = responseFromAid.Skip(numberOfBytesToTake);
			// The raw byte is cast to the enum without range checking, so unknown codes come
			// through as unnamed enum values.
			return (PiccoloServiceStatus) responseFromAidBytes[1];
		}
	}
}
