using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Emergency Management Service V1
    /// <para> </para>
    /// <para>Command group 11, command index 2 (service 2, function (command) 24, sub function (subcommand) 2)</para>
    /// </summary>
    /// <remarks>Command 2 / 24 / 2</remarks>
    internal partial class EmGetStatusV1Command : IEmGetStatusV1Command, IIsSupportedCommand
    {
        #region Fields

        /// <summary>
        /// Bit position of this command in the capability set; the constructor tests the literal 2,
        /// so keep both in step.
        /// </summary>
        public const int CapabilityBitIndex = 2;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether the accessory supports this command
        /// </summary>
        public bool IsSupported { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EmGetStatusV1Command" />.
        /// </summary>
        /// <param name="commandProcessor">Piccolo command processor</param>
        /// <param name="capabilities">AID capabilities</param>
        /// <param name="logger">Logger</param>
        public EmGetStatusV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is fixed at construction from the capabilities given here.
            IsSupported = capabilities.Contains(2);
        }

        #endregion

        #region Methods

        /// <summary>
        /// <para>Get Status Version 1</para>
        /// <para>Retrieves the Emergency Management service status summarized as a ready flag. If the ready flag is true,
        /// the emergency management service instance is operational.  A falue represents a non-operational state and
        /// supplemental diagnostic information is provided in the response to indicate the nature of the non-operational
        /// status.  In this event, the embedded device is expected to take remedial action or inform the
        /// user that appropriate remedial action is required and that the emergency management service is not
        /// functional. This command is only available if the Emergency Management service capability bit for this
        /// command is set.</para>
        /// <para>Contextual Summary</para>
        /// <para>Command 2 / 24 / 2</para>
        /// <para>Service: 2</para>
        /// <para>Command: 24</para>
        /// <para>Subcommand: 2</para>
        /// </summary>
        public Task<bool> GetStatusAsync()
        {
            // An unsupported command throws here, synchronously, before any log line or queueing.
            var cmd = CreateCommand();

            _logger?.Debug("Executing EmGetStatusV1()");

            // The result is only the ready flag; no diagnostic detail is decoded from the reply.
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// Response decoding and transformation for the contextual knowledge of the command to obscure the underlying
        /// piccolo protocol.
        /// </summary>
        private bool ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Instance wrapper so the decoder logs through this command's logger.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Decode collection of bytes
        /// </summary>
        /// <param name="responseFromAid">Bytes from accessory to decode</param>
        /// <param name="remainingBytes">Remaining bytes post decoding</param>
        /// <param name="logger">Logger for debug output</param>
        public static bool DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // An empty reply throws; the following check tests the same condition, so only this
            // first message is ever seen.
            if (responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to EmGetStatusV1");

            // Ensure more data exists to decode
            if (responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for EmGetStatusV1");

            // Decode encoded length.
            byte length = responseFromAid.Array[responseFromAid.Offset];

            // Ensure enough data exists to decode
            if (responseFromAid.Count < (length + 1))
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for EmGetStatusV1");

            // Decode Ready
            bool ready = responseFromAid.Count >= 2 && (responseFromAid.Array[responseFromAid.Offset + 1] & 0x01) != 0;

            // Only bit 0 of the first data byte sets ready; 02 03 07 gives true, 01 02 gives
            // false, and a length of zero gives false.
            logger?.Debug($"Decoded EmGetStatusV1Response(ready: {ready})");

            // Any bytes dangling after termination of the decode operation.
            remainingBytes = (responseFromAid.Count > Math.Max(1, length + 1))
                ? responseFromAid.Skip(Math.Max(1, length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;

            // Any further data bytes covered by the length are skipped, not decoded, and bytes
            // past the length are handed back as the remainder.
            return ready;
        }

        /// <summary>
        /// <para>Creates a new instance of <see cref="IPiccoloCommand{T}" /> to get status from the Emergency
        /// Management service.</para>
        /// </summary>
        /// <returns>Command ready for enqueing</returns>
        /// <exception cref="PiccoloProtocolCommandException">
        /// Thrown when command is not supported
        /// </exception>
        public IPiccoloCommand<bool> CreateCommand()
        {
            // Refuses to build when the status capability was not reported.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug("Creating EmGetStatusV1()");

            // The reply is reduced to a boolean by ResponseDecoder.
            return new ExtendedPacketizationPiccoloCommand<bool>(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        #endregion
    }
}
