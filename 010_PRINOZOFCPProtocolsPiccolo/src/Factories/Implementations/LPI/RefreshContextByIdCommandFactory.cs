/*
 * Builds Piccolo Programming-service commands that ask the device to refresh either every context
 * or one context chosen by id, and decodes the one-byte status reply. The four public methods
 * share the four-byte layout from CreateCommandBytes and differ only in the all-contexts flag and
 * the decoder they attach. DecodeResponse throws on a device error, while TryDecodeResponse
 * reports it as a (Success, ErrorCode) tuple. DecodeResponse is built on TryDecodeResponse, so
 * both read the status byte the same way.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

    /// <inheritdoc cref="IRefreshContextByIdCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.RefreshContextById instead.")]
    public class RefreshContextByIdCommandFactory : IRefreshContextByIdCommandFactory
    {
        /// <inheritdoc />
        public byte CommandCode => 0x54;

        /// <inheritdoc />
        public int CapabilityBitIndex => 20;

        /// <inheritdoc />
        public IPiccoloCommand CreateRefreshAllContextsCommand()
        {
            // The all-contexts flag is set and contextId defaults to 0, giving the bytes 0x54 0x00
            // 0x00 0x01.
            return new ExtendedPacketizationPiccoloCommand<LpiErrorCode>(
                PiccoloServiceType.Programming,
                this.CreateCommandBytes(true),
                false,
                this.DecodeResponse);
        }

        /// <inheritdoc />
        public IPiccoloCommand CreateRefreshContextByIdCommand(int contextId)
        {
            return new ExtendedPacketizationPiccoloCommand<LpiErrorCode>(
                PiccoloServiceType.Programming,
                this.CreateCommandBytes(false, contextId),
                false,
                this.DecodeResponse);
        }

        /// <inheritdoc />
        public IPiccoloCommand<(bool, LpiErrorCode)> CreateTryRefreshAllContextsCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<(bool Success, LpiErrorCode ErrorCode)>(
                        PiccoloServiceType.Programming,
                        this.CreateCommandBytes(true),
                        false,
                        TryDecodeResponse);
        }

        /// <inheritdoc />
        public IPiccoloCommand<(bool, LpiErrorCode)> CreateTryRefreshContextByIdCommand(int contextId)
        {
            return new ExtendedPacketizationPiccoloCommand<(bool Success, LpiErrorCode ErrorCode)>(
                        PiccoloServiceType.Programming,
                        this.CreateCommandBytes(false, contextId),
                        false,
                        TryDecodeResponse);
        }

        private LpiErrorCode DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var result = TryDecodeResponse(responseFromAid, out remainingBytes);
            if (!result.Success)
            {
                throw new InvalidOperationException("The command resulted in an error: " + result.ErrorCode);
            }

            // This is reached only on success, where TryDecodeResponse leaves the code at NoError.
            return result.ErrorCode;
        }

        private static (bool Success, LpiErrorCode ErrorCode) TryDecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            (bool Success, LpiErrorCode ErrorCode) result = (true, LpiErrorCode.NoError);
            var response = (IReadOnlyList<byte>)responseFromAid;

            // Bit 0 of the first status byte flags an error, and an empty segment makes this index
            // throw. Example: for 0x15, bit 0 is set and (0x15 & 0xFC) >> 2 gives error code 5;
            // bit 1 is never read.
            if ((response[0] & 0x01) == 0x01)
            {
                result.Success = false;

                var errorCode = (byte)((0xFC & response[0]) >> 2);
                result.ErrorCode = (LpiErrorCode)errorCode;
            }

            // Only the status byte is consumed, and any later bytes are handed back to the caller.
            remainingBytes = ArraySegmentExtensions.Skip(responseFromAid, 1);

            return result;
        }

        private byte[] CreateCommandBytes(bool allContexts, int contextId = 0)
        {
            var contextBytes = (ushort)contextId;
            var allContextsByte = Convert.ToByte(allContexts);

            // Example: a single context with contextId 300 (0x012C) gives 0x54 0x01 0x2C 0x00.
            return new[] { this.CommandCode, contextBytes.HighByte(), contextBytes.LowByte(), allContextsByte };
        }
    }
}
