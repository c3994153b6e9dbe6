/*
 * Builds the two-byte programming-service command that reads one context: the command code
 * followed by the context index. ExpectedPayloadSize gives callers a fixed payload size of 2.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
	/// <summary>
	///     Creates commands that read an LPI context.
	/// </summary>
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetContextV1 instead.", false)]
	public class ReadContextCommandFactory : IReadContextCommandFactory
	{
		#region IReadContextCommandFactory Members

		/// <inheritdoc />
		public int ExpectedPayloadSize()
		{
			// The size is the same for every context index.
			return 2;
		}

		/// <inheritdoc />
		public IPiccoloCommand CreateCommand( int contextIndex )
		{
			// The index must fit in a byte so the cast below keeps its value. Index 7 gives
			// {CommandCode, 0x07}, while 256 throws.
			contextIndex.ThrowIfOutOfBounds( nameof( contextIndex ),
			                                 byte.MinValue,
			                                 byte.MaxValue );

			var formattedCommand = new[] { CommandCode, ( byte )contextIndex };

			_logger.Debug(
				() => $"Creating get context command: {formattedCommand.ToHexString( " " )}." );

			return new PiccoloCommand( PiccoloServiceType.Programming, formattedCommand, true );
		}

		/// <inheritdoc />
		public byte CommandCode { get; } = 0x49;
		/// <inheritdoc />
		public int CapabilityBitIndex { get; } = 9;

		#endregion

		/// <summary>
		/// The logger is supplied through the NeedsDependency attribute and is not assigned in this
		/// class.
		/// </summary>
		[NeedsDependency]
		readonly ICategorizedLogger _logger;
	}
}
