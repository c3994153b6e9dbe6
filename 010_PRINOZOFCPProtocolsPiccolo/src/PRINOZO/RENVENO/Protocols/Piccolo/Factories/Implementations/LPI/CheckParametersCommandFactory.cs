namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
	using System;
	using System.Collections.Generic;
	using Commands;
	using Commands.Implementations;
	using Common.ComponentFramework;
	using Common.Extensions.System;
	using Common.Logging;
	using Factories.LPI;
    using static System.FormattableString;

	[Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CheckParametersV1 instead.", false)]
	public class CheckParametersCommandFactory : ICheckParametersCommandFactory
	{
		[NeedsDependency]
		private readonly ICategorizedLogger _logger;

		#region Implementation of IGinkoCommandFactory

		/// <summary>
		///     The numeric code used to identify this command
		/// </summary>
		public byte CommandCode => 0x4C;

		#endregion

		#region Implementation of IHasCapabilityBit

		/// <summary>
		///     The object will look for its capability bit in the "device capabilities under the supervisor service" response.
		/// </summary>
		public int CapabilityBitIndex { get; } = 12;

		#endregion

		#region Implementation of ICheckParametersCommandFactory

		/// <summary>
		///     Prepares the <see cref="ExtendedPacketizationPiccoloCommand" /> to get the check result from the device.
		/// </summary>
		/// <param name="contexts">The contexts names to check.</param>
		/// <exception cref="ArgumentNullException" />
		/// <returns>
		///     <see cref="IPiccoloCommand" />
		/// </returns>
		public IPiccoloCommand<int> CreateCommand(IList<ProtocolContextRequest> contexts)
		{
			// A null list throws up front, before any bytes are built or logged.
			contexts.ThrowIfNull(nameof(contexts));

			var commandBuilder = new PiccoloReadBitStream();
			commandBuilder.AppendByte(CommandCode);
			// The contexts are encoded straight after the command code, so their order in the list
			// is the order sent.
			commandBuilder.EncodeAndAppendContexts(contexts);

			_logger.Debug(() => Invariant($"Creating LPI Check Parameters command: {commandBuilder.Stream.ToHexString(" ")}."));
			return new
				ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming, commandBuilder.Stream, isProgrammingLockRequired: true,
				                                         responseDecodingFunc: DecodeResponse);
		}

		#endregion

		private int DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			// The reply must hold at least two bytes for the 16-bit result; shorter replies throw
			// InvalidOperationException.
			if (responseFromAid.Count < 2)
			{
				throw new
					InvalidOperationException($"Aid returned result of incorrect length: {responseFromAid.ToHexString(" ")}");
			}

			// Exactly two bytes are consumed; the result is read big-endian, so bytes 01 02 give
			// 258.
			remainingBytes = responseFromAid.Skip(2);
			return ((IReadOnlyList<byte>)responseFromAid).GetUInt16(0, true);
		}
	}
}
