/*
 * Builds the programming-service command that copies groups from one context to another, either a
 * listed set of group IDs or all of them, and decodes its one-byte status reply. Both public
 * methods go through CreateExtendedPacketizationPiccoloCommand. That method lays out the command
 * code, the source and target context IDs high byte first, a group-count byte and then the group
 * IDs. DecodeResponse turns the first reply byte into an LpiErrorCode and reports success only for
 * NoError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.CopyGroupsByIdV1 instead.", false)]
	public class CopyGroupsByIdCommandFactory : ICopyGroupsByIdCommandFactory
	{
		#region ICopyGroupsByIdCommandFactory Members

		public int CapabilityBitIndex { get; } = AddressRange.GetBitCount( 3, 1 );

		public byte CommandCode { get; } = 0x4B;

		/// <inheritdoc />
		public IPiccoloCommand< (bool Success, LpiErrorCode ErrorCode) > CreateCopyGroupsByIdCommand( 
			ushort sourceContextId, ushort targetContextId, IReadOnlyCollection< int > groupIdsToCopy )
		{
			// The list must be non-null and non-empty. Its count must be 1 to 255 because it is
			// later cast to the single count byte.
			groupIdsToCopy.ThrowIfNullOrEmpty( nameof( groupIdsToCopy ) );
			groupIdsToCopy.Count.ThrowIfOutOfBounds( "groupIdsToCopy has more elements than fit in the count byte.", 1,
			                                         byte.MaxValue );

			return CreateExtendedPacketizationPiccoloCommand( sourceContextId, targetContextId,
			                                                  groupIdsToCopy.AsReadOnlyList() );
		}

		/// <inheritdoc />
		public IPiccoloCommand< (bool Success, LpiErrorCode ErrorCode) > CreateCopyAllGroupsByIdCommand( 
			ushort sourceContextId, ushort targetContextId )
		{
			// With no group list the parameter stays null, so the count byte is 0 and no ID bytes
			// follow.
			return CreateExtendedPacketizationPiccoloCommand( sourceContextId, targetContextId );
		}

		#endregion

		private static (bool Success, LpiErrorCode ErrorCode) DecodeResponse(
			ArraySegment< byte > responseFromAid, out ArraySegment< byte > remainingBytes )
		{
			IReadOnlyList< byte > responseFromAidList = responseFromAid;
			// Everything after the status byte is handed back for further decoding. Reading index
			// 0 below assumes the reply holds at least one byte.
			remainingBytes = responseFromAid.Skip( 1 );
			var errorCode = LpiErrorCodeDecoder.DecodeLpiErrorCodeFromCommandResponse( responseFromAidList[ 0 ] );
			return ( errorCode == LpiErrorCode.NoError, errorCode );
		}

		/// <summary>
		///     Converts the group IDs to copy into the bytes of the command.
		/// </summary>
		/// <param name="groupIds">The group IDs to copy.</param>
		/// <returns>Two bytes per group ID, high byte first.</returns>
		private static byte[] ConvertGroupIdsToBytes( IReadOnlyList< int > groupIds )
		{
			var result = new List< byte >();

			foreach ( var groupId in groupIds )
			{
				// Every ID is range-checked before any is converted, so one bad ID throws before
				// any bytes are built. The 0 to 65535 range means the ushort cast keeps each
				// value.
				groupId.ThrowIfOutOfBounds( "An element of groupIds is out of range.", ushort.MinValue,
				                            ushort.MaxValue );
			}

			var shorterGroupIds = groupIds.SelectToArray( x => ( ushort ) x );
			foreach ( var shorterGroupId in shorterGroupIds )
			{
				// Each ID becomes two bytes, high byte first: group 300 (0x012C) yields 0x01,
				// 0x2C.
				result.Add( shorterGroupId.HighByte() );
				result.Add( shorterGroupId.LowByte() );
			}

			return result.ToArray();
		}

		private ExtendedPacketizationPiccoloCommand< (bool Success, LpiErrorCode ErrorCode) > CreateExtendedPacketizationPiccoloCommand(
			ushort sourceContextId, ushort targetContextId, IReadOnlyList< int > groupIdsToCopy = null )
		{
			byte numberOfGroupIdsToCopy = ( byte )( groupIdsToCopy?.Count ?? 0 );
			// For example, source 1, target 2 and groups [5] give CommandCode, 0x00, 0x01, 0x00,
			// 0x02, 0x01, 0x00, 0x05.
			var bytesToSend = new List< byte >
			                  {
				                  CommandCode, sourceContextId.HighByte(), sourceContextId.LowByte(), targetContextId.HighByte(),
				                  targetContextId.LowByte(),
				                  numberOfGroupIdsToCopy
			                  };
			if( groupIdsToCopy != null )
			{
				bytesToSend.AddRange( ConvertGroupIdsToBytes( groupIdsToCopy ) );
			}

			return new ExtendedPacketizationPiccoloCommand< (bool Success, LpiErrorCode ErrorCode) >( PiccoloServiceType.Programming, bytesToSend, false, DecodeResponse );
		}
	}
}
