using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The Start ADC Calibration Diagnostic Command will allow a client to start an ADC Accumulate for Calibration diagnostic command,  while device is in <b>HFS.05 - Test Diagnostics Verification Subsession</b> . (Reference: DOC115.001.01 COS Table B-1)&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///See: &lt;br /&gt;&#xD;
    ///**DOC115.001.01 - COS Firmware Design Specification Part 1 Section C  (APU Applets)** - Sections 7.2 and 7.3&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///Protocol Specification &#xD;
    ///|&#x9;Data&#x9;|&#x9;Byte Order&#x9;|&#x9;Type&#x9;|&#x9;Value&#x9;|&#x9;Description&#x9;|&#xD;
    ///|---|---|---|---|---|&#xD;
    ///|&#x9;`Service ID`&#x9;|&#x9;BE&#x9;|&#x9;`uint8`&#x9;|&#x9;0x02&#x9;|&#x9;ISS Control&#x9;|&#xD;
    ///|&#x9;`Command ID`&#x9;|&#x9;BE&#x9;|&#x9;`uint8`&#x9;|&#x9;0x11&#x9;|&#x9;Audio&#x9;|&#xD;
    ///|&#x9;`Sub-Command ID`&#x9;|&#x9;BE&#x9;|&#x9;`uint8`&#x9;|&#x9;0x10&#x9;|&#x9; Start&#x9;|&#xD;
    ///&lt;br /&gt;&#xD;
    ///</summary>
    internal class AudStartAdcCalibrationV1Command : IAudStartAdcCalibrationV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Service Id
        /// </summary>
        public static System.Byte ServiceId { get; } = 0x02;

        /// <summary>
        /// Command Id
        /// </summary>
        public static System.Byte CmdId { get; } = 0x11;

        /// <summary>
        /// Sub-command Id
        /// </summary>
        public static System.Byte SubcmdId { get; } = 0x10;



        /// <summary>
        /// The command is available only when the device's capability set contains this index.
        /// </summary>
        public const int CapabilityBitIndex = 17;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// This command does not need the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public AudStartAdcCalibrationV1Command(IPiccoloCommandProcessor commandProcessor, System.Collections.Generic.ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Support is decided once, at construction, from the capabilities passed in; a later
            // change to the set is not seen.
            this.IsSupported = capabilities.Contains(AudStartAdcCalibrationV1Command.CapabilityBitIndex);
        }

        /// <summary>
        /// CreateCommand throws before anything is sent if the device lacks support.
        /// </summary>
        public Task StartAdcCalibrationAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing AudStartAdcCalibrationV1()");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // Rejects the command before it is built, so an unsupported command never reaches the
            // processor.
            if (!IsSupported) { throw new PiccoloProtocolCommandException("Command not supported"); }
            _logger?.Debug($"Creating AudStartAdcCalibrationV1()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)AudStartAdcCalibrationV1Command.ServiceId, AudStartAdcCalibrationV1Command.ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// ToBytes, for AudStartAdcCalibrationV1Command, is used for generating a byte encoding of the parameters. 
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<byte> ToBytes()
        {
            // The payload starts after the service id, which the command wrapper carries
            // separately: command 0x11, then subcommand 0x10, with no arguments.
            var payload = new System.Collections.Generic.List<byte>() { 0x11, 0x10 };
            return payload;
        }

        /// <summary>
        /// FromBytes, for AudStartAdcCalibrationV1Command, is used for deserializing a byte encoding to a set of individual parameters.
        /// </summary>
        public static void FromBytes(System.ArraySegment<byte> bytes, out System.ArraySegment<byte> remainingBytes)
        {
            // The segment must hold at least two bytes. Nothing follows the ids, so the remainder
            // starts at byte 2.
            if (bytes.Array[bytes.Offset + 0] != AudStartAdcCalibrationV1Command.CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            if (bytes.Array[bytes.Offset + 1] != AudStartAdcCalibrationV1Command.SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
