/*
 * Builds the Programming-service command that asks the radio to verify a key, with a flag choosing
 * the private key, and reports the outcome as a bool. The argument is a single byte. The reply has
 * no length prefix and is read as a single status byte.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
        /// <inheritdoc cref="IRadioFrequencyVerifyMadeForIphoneKeyCommandFactory" />
        public class RadioFrequencyVerifyMadeForIphoneKeyCommandFactory : DeviceSubCommandFactory,
            IRadioFrequencyVerifyMadeForIphoneKeyCommandFactory
        {
            /// <inheritdoc />
            public IPiccoloCommand<bool> CreateCommand(bool isPrivateKey)
            {
                // isPrivateKey true sends 01, and false sends 00.
                byte[] data = {(byte) (isPrivateKey ? 0x01 : 0x00)};
                return new ExtendedPacketizationPiccoloCommand<bool>(
                    PiccoloServiceType.Programming, GetSubCommandBytes(data), true,
                    DecodeResponse);
            }

            /// <summary>
            /// Only one byte is consumed here, unlike the length-prefixed replies the other
            /// decoders expect.
            /// </summary>
            private bool DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            {
                IReadOnlyList<byte> responseAid = responseFromAid;
                // An empty reply raises InvalidOperationException here, instead of the index
                // exception the read below would throw.
                if (responseAid.Count < 1)
                {
                    throw new InvalidOperationException("Aid returned result of incorrect length: " +
                                                        responseAid.ToHexString(" "));
                }

                // Everything after the status byte is returned to the caller.
                remainingBytes = responseFromAid.Skip(1);

                // A status of 0 gives true and any other value gives false. So 00 yields true,
                // while 01 or FF yield false.
                return responseAid[0] == 0;
            }

            /// <inheritdoc />
            public override byte CommandCode => 0x09;

            /// <inheritdoc />
            public override int CapabilityBitIndex => 9;

            /// <inheritdoc />
            protected override DeviceCommandType CommandType => DeviceCommandType.RadioFrequency;
        }
}
