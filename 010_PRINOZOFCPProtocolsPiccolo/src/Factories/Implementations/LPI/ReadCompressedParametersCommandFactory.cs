/*
 * Builds the programming-service command that reads parameters in compressed form for a list of
 * context requests. A PiccoloReadBitStream takes the command-code byte first and then the encoded
 * context requests. The finished stream is logged as hex and wrapped in a PiccoloCommand.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
	/// <summary>
	///     Creates factory objects that generate commands to read LPI parameters.
	/// </summary>
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCompressedParametersV1 instead.", false)]
	public class ReadCompressedParametersCommandFactory : IReadCompressedParametersCommandFactory
	{
		#region IReadCompressedParametersCommandFactory Members

		/// <inheritdoc />
		public IPiccoloCommand CreateCommand( IList< ProtocolContextRequest > contexts )
		{
			// Null is rejected before any stream is built.
			contexts.ThrowIfNull( nameof( contexts ) );

			var readBitStream = new PiccoloReadBitStream();

			// Append the command code.
			readBitStream.AppendByte( CommandCode );

			// Next, encode and append all context requests.
			readBitStream.EncodeAndAppendContexts( contexts );

			_logger.Debug( () => $"Creating LPI Read Compressed Parameters Command: {readBitStream.Stream.ToHexString( " " )}." );

			return new PiccoloCommand( PiccoloServiceType.Programming, readBitStream.Stream, true );
		}

		/// <inheritdoc />
		public byte CommandCode { get; } = 0x47;
		/// <inheritdoc />
		public int CapabilityBitIndex { get; } = 7;

		#endregion

		/// <summary>
		/// This class never assigns the logger. CreateCommand therefore relies on it having been
		/// set by whatever honours the NeedsDependency attribute.
		/// </summary>
		[NeedsDependency]
		readonly ICategorizedLogger _logger;
	}
}
