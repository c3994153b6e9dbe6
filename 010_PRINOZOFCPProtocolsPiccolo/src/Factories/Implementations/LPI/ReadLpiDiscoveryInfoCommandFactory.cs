/*
 * Sends a one-byte programming-service request for LPI discovery information and parses the reply
 * into an LpiDefinition. DecodeResponse walks the reply with a running index: two single header
 * bytes, then a sequence of variable-length tables. Each table starts with a count, and its entry
 * lengths are read from the data itself, so every step depends on the index the previous step
 * left. The raw bytes of each table are kept and passed, with the counts, to the LpiDefinition
 * constructor. Whatever follows the last table is returned as remaining bytes.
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
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetDiscoveryInfoV1 instead.", false)]
	public class ReadLpiDiscoveryInfoCommandFactory : IReadLpiDiscoveryInfoCommandFactory
	{
		#region IReadLpiDiscoveryInfoCommandFactory Members

		public int CapabilityBitIndex { get; } = AddressRange.GetBitCount( 1, 5 );

		public byte CommandCode { get; } = 0x4D;

		public IPiccoloCommand< LpiDefinition > CreateCommand()
		{
			var bytesToSend = new List< byte >( 1 );
			bytesToSend.Add( CommandCode );

			return new ExtendedPacketizationPiccoloCommand< LpiDefinition >( PiccoloServiceType.Programming, bytesToSend,
			                                                               false, DecodeResponse );
		}

		#endregion

		private LpiDefinition DecodeResponse( ArraySegment< byte > responseFromAid, out ArraySegment< byte > remainingBytes )
		{
			IList< byte > responseFromAidList = responseFromAid;
			// Replies shorter than 41 bytes are rejected up front, with the whole reply in hex in
			// the exception message.
			if( responseFromAidList.Count < 41 )
			{
				throw new ArgumentOutOfRangeException( nameof( responseFromAid ),
				                                       "The aid returned insufficient data in response to a command: " +
				                                       responseFromAid.ToHexString( " " ) );
			}

			int index = 0;

			// Application profile ID.
			byte ap = responseFromAidList[ 0 ];

			// Service ID.
			byte serviceId = responseFromAidList[ 1 ];
			index += 2;

			// Max number of elementary groups that are supported.
			ushort maxElementaryGroupsSupported = responseFromAidList.AsReadOnlyList().GetUInt16( index, true );
			index += 2;

			// Get supported categories.
			var supportedCategories = new byte[] { };
			// Each entry is 4 bytes plus 2 per item, and the item count sits in the entry's fourth
			// byte. A size byte of 3 makes a 10-byte entry, and the entry is kept whole, header
			// included.
			for( var i = 0; i < maxElementaryGroupsSupported; i++ )
			{
				byte size = responseFromAidList[ index + 3 ];
				supportedCategories = supportedCategories.Concat(
					responseFromAidList.QuickSkip( index ).Take( 4 + 2 * size ).AsArray() );
				index += 4 + 2 * size;
			}

			// Get max context switch groups.
			ushort maxContextSwitchGroups = responseFromAidList.AsReadOnlyList().GetUInt16( index, true );
			index += 2;

			var contextSwitchGroups = new byte[] { };
			// Same layout as above but with 6 bytes per item, so a set size of 2 makes a 4 + 12 =
			// 16 byte entry.
			for( var i = 0; i < maxContextSwitchGroups; i++ )
			{
				byte setSize = responseFromAidList[ index + 3 ];
				contextSwitchGroups = contextSwitchGroups.Concat(
					responseFromAidList.QuickSkip( index ).Take( 4 + 6 * setSize ).AsArray() );
				index += 4 + 6 * setSize;
			}

			// Versions of applicable compression formats.
			byte numBytes = responseFromAidList[ index ];
			byte[] compressionFormats =
				responseFromAidList.QuickSkip( index + 1 ).Take( numBytes * 8 ).ToArray();

			index += 1 + ( numBytes * 8 );

			// Max compression ID of predefined LPI categories.
			byte numBytes2 = responseFromAidList[ index ];
			byte[] maxIdsOfPredefinedLpiCategories =
				responseFromAidList.QuickSkip( index + 1 ).Take( numBytes2 * 2 ).ToArray();

			index += 1 + ( numBytes2 * 2 );

			// This block has the same count-then-2-bytes layout as the block above.
			byte numBytes3 = responseFromAidList[ index ];
			byte[] additionalEntries =
				responseFromAidList.QuickSkip( index + 1 ).Take( numBytes3 * 2 ).ToArray();

			index += 1 + ( numBytes3 * 2 );

			// Maximum compression format.
			byte maxCompressionFormats = responseFromAidList[ index ];
			index++;

			var maxCompressionFormatPerBank = new byte[] { };
			// Each bank entry starts with its own count byte and then 2 bytes per count, with the
			// count byte kept. A count of 3 takes 7 bytes.
			for( var i = 0; i < maxCompressionFormats; i++ )
			{
				byte maxCompressionFormat = responseFromAidList[ index ];
				maxCompressionFormatPerBank = maxCompressionFormatPerBank.Concat(
					responseFromAidList.QuickSkip( index ).Take( 1 + 2 * maxCompressionFormat ).ToArray() );
				index += 1 + ( 2 * maxCompressionFormat );
			}

			// The index now points just past the last table, so anything after it is left for the
			// caller.
			remainingBytes = responseFromAid.Skip( index );
			return new LpiDefinition( ap, serviceId, maxElementaryGroupsSupported, supportedCategories,
			                          maxContextSwitchGroups, contextSwitchGroups, numBytes, compressionFormats,
			                          numBytes2, maxIdsOfPredefinedLpiCategories, numBytes3, additionalEntries,
			                          maxCompressionFormats, maxCompressionFormatPerBank );
		}
	}
}
