using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
	/// <summary>
	/// This adapts the generated compressed-parameters command to the logical-parameter read
	/// interface used when splitting reads into commands.
	/// </summary>
	public class ReadCompressedMinimumElementsCommandFactory : IReadLogicalParametersCommandFactory
	{
		private readonly IProtocolContextRequestFactory              _protocolContextRequestFactory;
		private readonly ILpiGetCompressedParametersV1Command _getCompressedParametersCommand;

		/// <summary>
		/// This overload uses the shared common context-request factory.
		/// </summary>
		public ReadCompressedMinimumElementsCommandFactory(
			ILpiGetCompressedParametersV1Command getCompressedParametersCommand )
			: this( ProtocolContextRequestFactory.Common, getCompressedParametersCommand )
		{
		}

		public bool IsCompressedReadCommand => true;

		public ReadCompressedMinimumElementsCommandFactory(
			IProtocolContextRequestFactory protocolContextRequestFactory,
			ILpiGetCompressedParametersV1Command getCompressedParametersCommand )
		{
			_protocolContextRequestFactory =
				protocolContextRequestFactory.ThrowIfNull( nameof( protocolContextRequestFactory ) );
			_getCompressedParametersCommand =
				getCompressedParametersCommand.ThrowIfNull( nameof( getCompressedParametersCommand ) );
		}

		/// <inheritdoc />
		public byte CommandCode => InternalLpiGetCompressedParametersV1Command.CmdId;
		/// <inheritdoc />
		public int CapabilityBitIndex => 7;

		/// <summary>
		/// Because any set of elements is accepted, callers never need to route elements to a
		/// different read command.
		/// </summary>
		public bool IsCommandCompatibleWith( IReadOnlyList< ElementKey > elements )
		{
			// Compressed minimum element reads can be used with any elements.
			return true;
		}

		/// <summary>
		/// The request size is measured by building the real command, so it follows the encoder
		/// exactly, at the cost of a full encode on each call.
		/// </summary>
		public int CalculateRequestByteCount( IReadOnlyList< ElementKey > elements )
		{
			IList< ProtocolContextRequest > protocolContextRequests =
				_protocolContextRequestFactory.CreateProtocolContextRequests( elements );
			return _getCompressedParametersCommand.CreateCommand( protocolContextRequests ).CommandBytes.Count;
		}

		/// <summary>
		///     Calculates the number of bytes in the command response.
		/// </summary>
		/// <remarks>
		///     The number of bytes in the response is unknown until the response itself is actually seen. The best we can do is
		///     compare
		///     the current response byte count with a low watermark and only send additional commands if the response exceeds
		///     the low watermark byte count.
		/// </remarks>
		/// <param name="elements">Elements included in the command.</param>
		/// <param name="contextProperties">Properties of the context.</param>
		/// <returns>The number of bytes expected in the command response.</returns>
		public int CalculateResponseByteCount( IReadOnlyList< ElementKey > elements,
		                                       IContextProperties contextProperties )
		{
			// The response length cannot be predicted before it arrives, so a one-byte lower bound
			// is returned, matching the remarks above.
			return 1; // Success or failure indication, 1 byte.
		}

		/// <inheritdoc />
		public int CalculateEffectiveByteCount( IReadOnlyList< ElementKey > elements,
		                                        IContextProperties contextProperties )
		{
			return 1; // Success or failure indication, 1 byte.
		}

		/// <summary>
		///     Creates the read parameters command.
		/// </summary>
		/// <param name="elements">Elements included in the command.</param>
		/// <param name="contextProperties">Properties of the context.</param>
		/// <returns>A helper command object that provides information on the command and its response.</returns>
		public KeyValuePair< IReadOnlyCollection< ElementKey >, IPiccoloCommand > CreateCommand(
			IReadOnlyList< ElementKey > elements, IContextProperties contextProperties )
		{
			IList< ProtocolContextRequest > protocolContextRequests =
				_protocolContextRequestFactory.CreateProtocolContextRequests( elements );
			IPiccoloCommand command = _getCompressedParametersCommand.CreateCommand( protocolContextRequests );
			// All requested elements are covered by the single command, so the full list is
			// returned as its key.
			return new KeyValuePair< IReadOnlyCollection< ElementKey >, IPiccoloCommand >( elements, command );
		}
	}
}
