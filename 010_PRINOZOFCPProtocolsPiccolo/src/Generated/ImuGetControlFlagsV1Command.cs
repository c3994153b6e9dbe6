/*
 * Wraps the IMU request that reads the control flags, sent as 0x15 0x03 on service 0x02. Support
 * is fixed in the constructor by whether capability 3 is in the set passed in, and CreateCommand
 * throws when it is not. The command object it builds carries ResponseDecoder, which forwards the
 * device's reply to the static DecodeResponseFromAid. That method builds an
 * ImuGetControlFlagsV1Response, logs it and hands back any bytes past that response. FromBytes
 * checks the two request header bytes and returns the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("ReSharper", "RedundantUnnamedMemberInTupleCreation", Justification = "Reviewed. Suppression is OK here.")]
    internal class ImuGetControlFlagsV1Command : IImuGetControlFlagsV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 3;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public ImuGetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;

            this.IsSupported = capabilities.Contains(ImuGetControlFlagsV1Command.CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<IImuGetControlFlagsV1Response> GetControlFlagsAsync()
        {
            var command = CreateCommand();
            this._logger?.Debug("Executing ImuGetControlFlagsV1()");

            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance wrapper so the command object can call the static decoder with this command's
        /// logger.
        /// </summary>
        private IImuGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return ImuGetControlFlagsV1Command.DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// Static, so a reply can be decoded without a command instance; the logger is optional and
        /// skipped when null.
        /// </summary>
        public static IImuGetControlFlagsV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // Parsing happens in the response constructor, which also sets remainingBytes.
            var response = new ImuGetControlFlagsV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");

            return response;
        }

        public IPiccoloCommand<IImuGetControlFlagsV1Response> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug("Creating ImuGetControlFlagsV1()");

            // The decoder delegate is what turns the device's reply into the response type
            // returned by GetControlFlagsAsync.
            return new ExtendedPacketizationPiccoloCommand<IImuGetControlFlagsV1Response>(
                (PiccoloServiceType)ImuGetControlFlagsV1Command.ServiceId,
                ToBytes(),
                this._isProgrammingLockRequired,
                this.ResponseDecoder
            );
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // CmdId 0x15 then SubcmdId 0x03, with no argument bytes.
            return new List<byte> { 0x15, 0x03 };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != ImuGetControlFlagsV1Command.CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != ImuGetControlFlagsV1Command.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // An input of exactly two bytes leaves an empty remainder; anything longer is passed
            // on after the header.
            remainingBytes = bytes.Count <= 2 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(2);
        }

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x15;

        public static byte SubcmdId { get; } = 0x03;
    }
}
