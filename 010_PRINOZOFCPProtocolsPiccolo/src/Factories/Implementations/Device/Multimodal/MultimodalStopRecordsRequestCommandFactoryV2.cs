/*
 * Builds the V2 multimodal stop-records-request sub-command and checks its reply for an error
 * code. The request payload is 0x01 followed by the modality. DecodeResponse checks the length
 * byte, advances past the reply, and throws for any nonzero error byte at index 1. It returns null
 * when the stop succeeds, so success is signalled only by not throwing.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal
{
	/// <inheritdoc cref="IMultimodalStopRecordsRequestCommandFactoryV2"/>
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StopRecordsRequestV2 instead.", false)]
	public class MultimodalStopRecordsRequestCommandFactoryV2 : DeviceSubCommandFactory, IMultimodalStopRecordsRequestCommandFactoryV2
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x0B;

        ///<inheritdoc />
        public override int CapabilityBitIndex => 11;

        ///<inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(OperableModalityIdentifiers modalityIdentifier)
        {
            // The payload is two bytes, 01 then the modality byte.
            var subCommandBytes = new[]
            {
                (byte)0x01,
                (byte)modalityIdentifier
            };

            // A decoder is passed so that the error byte is checked, although the result type is
            // INullResponse.
            return new ExtendedPacketizationPiccoloCommand<INullResponse>(PiccoloServiceType.Programming, GetSubCommandBytes(subCommandBytes), false,
                DecodeResponse);
        }

        /// <summary>
        /// Expected reply layout is a length byte, then an error byte at index 1.
        /// </summary>
        private INullResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var source = (IReadOnlyList<byte>)responseFromAid;
            var lengthField = source[0];
            // A length of zero would leave no error byte, so it is rejected.
            if (lengthField < (1))
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned an invalid length field in response to a command: " +
                                                                               responseFromAid.ToHexString(" "));
            }

            var lengthFieldPlusOne = lengthField + 1;

            if (source.Count < lengthFieldPlusOne)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to a command: " +
                                                                               responseFromAid.ToHexString(" "));
            }

            // Here the remaining bytes are set before the error checks, not after them as in the
            // read-records decoder.
            remainingBytes = responseFromAid.Skip(lengthFieldPlusOne);

            // Code 1 is reported as an invalid modality, and the code is appended to the message.
            if (source[1] == 1)
            {
                throw new InvalidOperationException("The modality identifier provided is not valid. Error code :" + source[1]);
            }

            // Any other nonzero code is reported as a failed stop.
            if (source[1] != 0)
            {
                throw new InvalidOperationException("An error has occured while trying to stop the records request. Error code :" + source[1]);
            }

            // Returns null on success, because there is no response payload to build.
            return null;
        }
    }
}
