namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
	using System;
	using System.Collections.Generic;
	using Commands;
	using Commands.Implementations;
	using Common.ComponentFramework;
	using Common.Extensions.System;
	using Common.Logging;
    using static System.FormattableString;

	[Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.WriteFileV1 instead.", false)]
	public class WriteFileCommandFactory : IWriteFileCommandFactory
	{
		/// <summary>
		/// Fixed header size used only to presize the list: one command byte, a 24-bit length and a
		/// 24-bit offset.
		/// </summary>
		private const byte BytesCountBeforeData = 1 + // command
		                                          3 + // length
		                                          3; // block offset
		[NeedsDependency]
		private readonly ICategorizedLogger _logger;

		#region Implementation of IWriteFileCommandFactory

		/// <summary>
		///     The numeric code used to identify this command
		/// </summary>
		public byte CommandCode { get; } = 0x2D;

		/// <summary>
		///     The object will look for its capability bit in the "device capabilities under the supervisor service" response.
		/// </summary>
		public int CapabilityBitIndex => 13;

		/// <summary>
		///     Create a new command to write a single file.
		/// </summary>
		/// <param name="byteOffset">The location in the designated file to write the bytes.</param>
		/// <param name="data">The data to write.  The length of the data must be between 1 and 2^24 bytes.</param>
		/// <returns>
		///     <see cref="IPiccoloCommand" />
		/// </returns>
		/// <exception cref="ArgumentOutOfRangeException">
		///     Thrown when the buffer length does not fall within the rule, or a block index is
		///     out of range for the 3 byte offset.
		/// </exception>
		public IPiccoloCommand<INullResponse> CreateCommand(int byteOffset, IReadOnlyList<byte> data)
		{
			// The offset must fit the 24-bit field, so 0 to 0xFFFFFF; larger values throw instead
			// of wrapping.
			byteOffset.ThrowIfOutOfBounds(nameof(byteOffset), lowerBound: 0x00, upperBound: 0xFFFFFF);
			// Length must also fit 24 bits and cannot be zero; a null data list throws
			// NullReferenceException here rather than ArgumentNullException.
			if (data.Count == 0 || data.Count > 0xFFFFFF)
			{
				throw new ArgumentOutOfRangeException(nameof(data),
				                                      Invariant(
				                                                $"Invalid data length of '{data.Count}'. The buffer should have at least 1 byte and at most {0xFFFFFF} bytes."));
			}
			var totalBufferLength = data.Count;

			// Capacity is header plus data, so building the packet does not reallocate; 10 data
			// bytes give a 17-byte command.
			var formattedCommand = new List<byte>(BytesCountBeforeData + data.Count) {CommandCode}; //Starting from command.

			// Order on the wire is command, length, offset, data; with 4 bytes at offset 0x100 the
			// header reads 2D 00 00 04 00 01 00.
			formattedCommand.AddRange(totalBufferLength.To24BitBigEndianInt());
			formattedCommand.AddRange(byteOffset.To24BitBigEndianInt());
			formattedCommand.AddRange(data);

			_logger.Debug(() => Invariant($"Creating write file command: {formattedCommand.ToHexString(" ")}."));
			return new
				ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, formattedCommand,
				                                                    isProgrammingLockRequired: true);
		}

		#endregion
	}
}
