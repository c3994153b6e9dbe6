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
    /// The Start ADC Calibration Diagnostic Command will allow a client to start an ADC Accumulate for Calibration diagnostic command,  while device is in <b>HFS.05 - Test Diagnostics Verification Subsession</b>&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///See: &lt;br /&gt;&#xD;
    ///**DOC115.001.01 - COS Firmware Design Specification Part 1 Section C  (APU Applets)** - Sections 7.2 and 7.3&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///_Protocol Specification_ &#xD;
    ///| Data | Byte Order | Type | Value | Description |&#xD;
    ///|------|------------|------|-------|-------------|&#xD;
    ///| `Service ID` | BE | `uint8` | 0x02 | ISS Control |&#xD;
    ///| `Command ID` | BE | `uint8` | 0x11 | Audio |&#xD;
    ///| `Sub-Command ID` | BE | `uint8` | 0x11 | Start|&#xD;
    ///| `Offset to next subcommand` | BE | `uint8` |  | Length of sub-command including `Offset to next subcommand` bytes |&#xD;
    ///| `Number of Iterations to Average 1` | BE | `uint8` |  | Number of iterations to be averaged for dBrms value |&#xD;
    ///| `Number of Iterations to Average 2` | BE | `uint8` | | Number of iterations to be averaged for WPECPower value |&#xD;
    ///| `Number of Iterations to Average 3` | BE | `uint8` | | Number of iterations to be averaged for FFTPower value |&#xD;
    ///| `Number of Iterations to Average 4` | BE | `uint8` | | Number of iterations to be averaged for dBrmsOutputPath value |&#xD;
    ///&lt;br /&gt;&#xD;
    ///</summary>
    internal class AudStartAdcCalibrationV2Command : IAudStartAdcCalibrationV2Command, IIsSupportedCommand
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
        public static System.Byte SubcmdId { get; } = 0x11;



        /// <summary>
        /// This is the same capability index that V3 uses, so one capability enables both.
        /// </summary>
        public const int CapabilityBitIndex = 18;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// This command does not need the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public AudStartAdcCalibrationV2Command(IPiccoloCommandProcessor commandProcessor, System.Collections.Generic.ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Support is decided once, at construction, from the capabilities passed in.
            this.IsSupported = capabilities.Contains(AudStartAdcCalibrationV2Command.CapabilityBitIndex);
        }

        public Task StartAdcCalibrationAsync(System.Byte numCalsToAverage1, System.Byte numCalsToAverage2, System.Byte numCalsToAverage3, System.Byte numCalsToAverage4)
        {
            var command = CreateCommand(numCalsToAverage1, numCalsToAverage2, numCalsToAverage3, numCalsToAverage4);
            _logger?.Debug($"Executing AudStartAdcCalibrationV2(numCalsToAverage1: {numCalsToAverage1}, numCalsToAverage2: {numCalsToAverage2}, numCalsToAverage3: {numCalsToAverage3}, numCalsToAverage4: {numCalsToAverage4})");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(System.Byte numCalsToAverage1, System.Byte numCalsToAverage2, System.Byte numCalsToAverage3, System.Byte numCalsToAverage4)
        {
            if (!IsSupported) { throw new PiccoloProtocolCommandException("Command not supported"); }
            // Byte arguments always fall within 0..255, so these checks never throw here.
            numCalsToAverage1.ThrowIfOutOfBounds("numCalsToAverage1", 0, 255);
            numCalsToAverage2.ThrowIfOutOfBounds("numCalsToAverage2", 0, 255);
            numCalsToAverage3.ThrowIfOutOfBounds("numCalsToAverage3", 0, 255);
            numCalsToAverage4.ThrowIfOutOfBounds("numCalsToAverage4", 0, 255);
            _logger?.Debug($"Creating AudStartAdcCalibrationV2(numCalsToAverage1: {numCalsToAverage1}, numCalsToAverage2: {numCalsToAverage2}, numCalsToAverage3: {numCalsToAverage3}, numCalsToAverage4: {numCalsToAverage4})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)AudStartAdcCalibrationV2Command.ServiceId, AudStartAdcCalibrationV2Command.ToBytes(numCalsToAverage1, numCalsToAverage2, numCalsToAverage3, numCalsToAverage4), _isProgrammingLockRequired);
        }

        /// <summary>
        /// ToBytes, for AudStartAdcCalibrationV2Command, is used for generating a byte encoding of the parameters. 
        /// </summary>
        /// <param name="numCalsToAverage1">
        /// Number of iterations to be averaged for dBrms value
        ///</param>
        /// <param name="numCalsToAverage2">
        /// Number of iterations to be averaged for WPECPower value
        ///</param>
        /// <param name="numCalsToAverage3">
        /// Number of iterations to be averaged for FFTPower value
        ///</param>
        /// <param name="numCalsToAverage4">
        /// Number of iterations to be averaged for dBrmsOutputPath value
        ///</param>
        public static System.Collections.Generic.IReadOnlyList<byte> ToBytes(System.Byte numCalsToAverage1, System.Byte numCalsToAverage2, System.Byte numCalsToAverage3, System.Byte numCalsToAverage4)
        {
            var payload = new System.Collections.Generic.List<byte>() { 0x11, 0x11 };
            // The offset byte counts the four average bytes that follow it. A subcommand therefore
            // takes 3 + 4 = 7 bytes: command, subcommand, offset, then the four counts.
            System.Byte offsetNextSubcommand = 4; // plus.. for this subcommand
            payload.Add(offsetNextSubcommand);
            payload.AddRange(numCalsToAverage1.ToBigEndianBytes(1));
            payload.AddRange(numCalsToAverage2.ToBigEndianBytes(1));
            payload.AddRange(numCalsToAverage3.ToBigEndianBytes(1));
            payload.AddRange(numCalsToAverage4.ToBigEndianBytes(1));
            return payload;
        }

        /// <summary>
        /// FromBytes, for AudStartAdcCalibrationV2Command, is used for deserializing a byte encoding to a set of individual parameters.
        /// </summary>
        public static (
            System.Byte offsetNextSubcommand,
            System.Byte numCalsToAverage1,
            System.Byte numCalsToAverage2,
            System.Byte numCalsToAverage3,
            System.Byte numCalsToAverage4
        ) FromBytes(System.ArraySegment<byte> bytes, out System.ArraySegment<byte> remainingBytes)
        {
            // This needs at least 7 bytes, because every field is read without a length check.
            if (bytes.Array[bytes.Offset + 0] != AudStartAdcCalibrationV2Command.CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            if (bytes.Array[bytes.Offset + 1] != AudStartAdcCalibrationV2Command.SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }
            var offsetNextSubcommand = bytes.Array[bytes.Offset + 2];
            var numCalsToAverage1 = bytes.Array[bytes.Offset + 3];
            var numCalsToAverage2 = bytes.Array[bytes.Offset + 4];
            var numCalsToAverage3 = bytes.Array[bytes.Offset + 5];
            var numCalsToAverage4 = bytes.Array[bytes.Offset + 6];
            // The next subcommand starts 3 + offset bytes in. With offset 4, the remainder begins
            // at byte 7.
            remainingBytes = bytes.Count > offsetNextSubcommand + 3 ? bytes.Skip(offsetNextSubcommand + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (offsetNextSubcommand, numCalsToAverage1, numCalsToAverage2, numCalsToAverage3, numCalsToAverage4);
        }
    }
}
