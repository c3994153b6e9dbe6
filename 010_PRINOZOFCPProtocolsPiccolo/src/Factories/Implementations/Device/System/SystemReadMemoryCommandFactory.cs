/*
 * Builds the system sub-command that reads a block of device memory. The caller names a memory
 * bank, a start address and a byte count, and CreateCommand checks them and packs them into a
 * seven-byte payload. Because the expected response length differs per call, CreateResponseDecoder
 * wraps that length in a small ResponseDecoder object, and its Decode method becomes the command's
 * decode delegate. The bank check and the bank's ID byte both come from the injected
 * _memoryProperties provider.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ReadMemoryV1 instead.", false)]
    public class SystemReadMemoryCommandFactory
                                                : DeviceSubCommandFactory,
                                                  ISystemReadMemoryCommandFactory
    {
        /// <summary>
        /// The component framework fills this through the NeedsDependency marker. CreateCommand
        /// reads it to validate the bank and to fetch the bank's ID byte.
        /// </summary>
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _memoryProperties;

        public override byte CommandCode { get; } = 17;

        public override int CapabilityBitIndex { get; } = 17;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<byte[]> CreateCommand(MemoryIdentifier memory,
                                                     uint address,
                                                     int length)
        {
            // Runs before the ID lookup below, so an unsupported bank is rejected before any bytes
            // are built.
            _memoryProperties.ThrowIfMemoryBankIsNotSupported(memory);
            // The 1 to 65535 range keeps the ushort cast below lossless; 0 and 65536 both throw.
            length.ThrowIfOutOfBounds(nameof(length), 1, 65535);
            var capturedLength = (ushort)length;

            // The address takes four bytes. They are appended after the bank ID and the two length
            // bytes, filling the seven slots the list is sized for.
            var args = address.ToBigEndianBytes(4);

            // Layout is the bank ID, then the length's high byte, then its low byte. For a length
            // of 300 (0x012C) that is the ID, 0x01, 0x2C.
            var cmdWithoutSubcmdBytes = new List<byte>(7)
                                        {
                                            _memoryProperties.MemoryBankProperties[memory].ID,
                                            capturedLength.HighByte(),
                                            capturedLength.LowByte()
                                        };

            cmdWithoutSubcmdBytes.AddRange(args);

            return new ExtendedPacketizationPiccoloCommand<byte[]>(
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(cmdWithoutSubcmdBytes),
                    true,
                    CreateResponseDecoder(length));
        }

        /// <summary>
        /// Returns a delegate bound to a fresh ResponseDecoder, so each command keeps its own
        /// requested length.
        /// </summary>
        private static ExtendedPacketizationPiccoloCommand<byte[]>.ResponseDecoder
            CreateResponseDecoder(int responseLength)
        {
            var decoder = new ResponseDecoder(responseLength);

            return decoder.Decode;
        }

        private class ResponseDecoder
        {
            private readonly int _responseLength;

            public ResponseDecoder(int responseLength)
            {
                _responseLength = responseLength;
            }

            public byte[] Decode(ArraySegment<byte>  responseFromAid,
                                 out ArraySegment<byte> remainingBytes)
            {
                var response = responseFromAid as IReadOnlyList<byte>;

                // Fewer bytes than requested throws. Extra bytes are allowed and are left in
                // remainingBytes.
                if (response.Count < _responseLength)
                {
                    throw new InvalidOperationException(
                            FormattableString.Invariant(
                                    $"Expected {_responseLength} bytes but aid returned {response.Count}: {response.ToHexString(" ")}"));
                }

                remainingBytes = responseFromAid.Skip(_responseLength);

                var memory = new byte[_responseLength];

                // Copies into a new array, so the result does not share storage with the response
                // buffer.
                for (var i = 0; i < _responseLength; i++)
                {
                    memory[i] = response[i];
                }

                return memory;
            }
        }
    }
}
