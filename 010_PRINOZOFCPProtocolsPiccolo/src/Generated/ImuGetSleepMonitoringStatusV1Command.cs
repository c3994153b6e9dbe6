/*
 * Wraps the IMU request for the sleep-monitoring status, sent as 0x15 0x0E with a trailing 0x00 on
 * service 0x02. IsSupported is fixed in the constructor by whether capability 18 is present, and
 * CreateCommand throws when it is not, so GetSleepMonitoringStatusAsync fails before logging or
 * sending. The command object carries ResponseDecoder, which forwards the reply to the static
 * DecodeResponseFromAid; that builds an ImuGetSleepMonitoringStatusV1Response, logs it and reports
 * leftover bytes. Unlike the two-byte requests beside it, FromBytes here reads a length byte after
 * the header and skips that many argument bytes.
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
    internal class ImuGetSleepMonitoringStatusV1Command : IImuGetSleepMonitoringStatusV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability number 18 in the set passed to the constructor enables this command.
        /// </summary>
        public const int CapabilityBitIndex = 18;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public ImuGetSleepMonitoringStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;

            this.IsSupported = capabilities.Contains(ImuGetSleepMonitoringStatusV1Command.CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<IImuGetSleepMonitoringStatusV1Response> GetSleepMonitoringStatusAsync()
        {
            var command = CreateCommand();
            this._logger?.Debug("Executing ImuGetSleepMonitoringStatusV1()");

            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Lets the command object reach the static decoder with this instance's logger.
        /// </summary>
        private IImuGetSleepMonitoringStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return ImuGetSleepMonitoringStatusV1Command.DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// Usable without an instance; logging happens only when a logger is given.
        /// </summary>
        public static IImuGetSleepMonitoringStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new ImuGetSleepMonitoringStatusV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");

            return response;
        }

        public IPiccoloCommand<IImuGetSleepMonitoringStatusV1Response> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug("Creating ImuGetSleepMonitoringStatusV1()");

            return new ExtendedPacketizationPiccoloCommand<IImuGetSleepMonitoringStatusV1Response>(
                (PiccoloServiceType)ImuGetSleepMonitoringStatusV1Command.ServiceId,
                ToBytes(),
                this._isProgrammingLockRequired,
                this.ResponseDecoder
            );
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // The 0x00 sits where FromBytes reads the length, so the request declares no argument
            // bytes.
            return new List<byte> { 0x15, 0x0E, 0x00 };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != ImuGetSleepMonitoringStatusV1Command.CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != ImuGetSleepMonitoringStatusV1Command.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Needs at least three bytes; the length byte counts the argument bytes that follow
            // the three-byte header.
            var length = bytes.Array[bytes.Offset + 2];
            // For the ToBytes output, length 0 gives 3 ≤ 3 and an empty remainder. With length 2
            // and 7 bytes, the last 2 bytes, starting at index 5, are passed on.
            remainingBytes = bytes.Count <= (length + 3) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip(length + 3);
        }

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x15;

        public static byte SubcmdId { get; } = 0x0E;
    }
}
