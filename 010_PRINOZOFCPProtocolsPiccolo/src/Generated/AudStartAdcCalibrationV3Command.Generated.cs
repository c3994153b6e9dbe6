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
    /// The Start ADC Calibration Diagnostic Command will allow a client to start a new ADC Accumulate for Calibration diagnostic command while device is in <b>HFS.05 - Test Diagnostics Verification Subsession</b>&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///See: &lt;br /&gt;&#xD;
    ///**DOC115.001.01 - COS Firmware Design Specification Part 1 Section C  (APU Applets)** - Sections 7.2 and 7.3&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///_Protocol Specification_ &#xD;
    ///| Data | Byte Order | Type | Value | Description |Notes|&#xD;
    ///|------|------------|------|-------|-------------|-----|&#xD;
    ///| `Service ID` | BE | `uint8` | 0x02 | ISS Control |if a previous iteration is not complete. Device will respond with an error|&#xD;
    ///| `Command ID` | BE | `uint8` | 0x11 | Audio |if a user provides `dBrmUserSet Called` with an invalid value.|&#xD;
    ///| `Sub-Command ID` | BE | `uint8` | 0x11 | Start |The client can provide 4 list of valid dBrm floating point values. If a target level is |&#xD;
    ///|  |  |  |  |  | not provided (null pointer NULL) then the device will use the default target values.&lt;br /&gt;`dBrmUserSet1` corresponds to `dBrms Called O/P`&lt;br /&gt;&lt;br /&gt;The device will report which value did not pass verification|&#xD;
    ///|  |  |  |  |  |`dBrmUserSet2` corresponds to `Hearing Aid SPL`&lt;br /&gt;`dBrmUserSet3` corresponds to `FFT`&lt;br /&gt;`dBrmUserSet4` corresponds to `dBrms Output Path`|&#xD;
    ///|  |  |  |  |  |Notes: Device responds ACK once it verifies that there&apos;s no previous iterations and all the user provided target values are in range|&#xD;
    ///|  |  |  |  |  |      (informally -79 dBrms - 0 dBrms)|&#xD;
    ///|  |  |  |  |  |      The values are converted to floats. The client doesn&apos;t have direct access to floats|&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    /// _Example Commands_&lt;br /&gt;&#xD;
    ///  &#xD;
    ///| Iteration | Command | Description |&#xD;
    ///|-----------|---------|-------------|&#xD;
    ///| 1 |&lt;pre&gt;&#xD;
    ///StartAdcCalibrationV3( (null, null, null, null) )&lt;pre&gt;| Narrow-Band Noise|&#xD;
    ///| 2 |&lt;pre&gt;&#xD;
    ///StartAdcCalibrationV3( (-70, -70, -70, -70) )&lt;pre&gt;| Smooth-Speech Noise|&#xD;
    ///| 3 |&lt;pre&gt;&#xD;
    ///StartAdcCalibrationV3( (-50, -50, -50, -50) )&lt;pre&gt;| FFT diff noise|&#xD;
    ///| 4 |&lt;pre&gt;&#xD;
    ///StartAdcCalibrationV3( (-30, -60, -30, -60) )&lt;pre&gt;| Single Narrow-Band tone at -30 dBrms|&#xD;
    ///| 5 |&lt;pre&gt;&#xD;
    ///StartAdcCalibrationV3( (-30, -30, -30, -30) )&lt;pre&gt;| FFT diff tone|&#xD;
    ///   &#xD;
    ///&lt;br /&gt;&#xD;
    ///</summary>
    internal class AudStartAdcCalibrationV3Command : IAudStartAdcCalibrationV3Command, IIsSupportedCommand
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
        /// This shares capability index 18 with V2, and it also shares the same command and
        /// subcommand bytes.
        /// </summary>
        public const int CapabilityBitIndex = 18;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// This command does not need the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public AudStartAdcCalibrationV3Command(IPiccoloCommandProcessor commandProcessor, System.Collections.Generic.ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Support is decided once, at construction, from the capabilities passed in.
            this.IsSupported = capabilities.Contains(AudStartAdcCalibrationV3Command.CapabilityBitIndex);
        }

        public Task StartAdcCalibrationAsync(System.Byte numCalsToAverage0, System.Byte numCalsToAverage1, System.Byte numCalsToAverage2, System.Byte numCalsToAverage3)
        {
            var command = CreateCommand(numCalsToAverage0, numCalsToAverage1, numCalsToAverage2, numCalsToAverage3);
            _logger?.Debug($"Executing AudStartAdcCalibrationV3(numCalsToAverage0: {numCalsToAverage0}, numCalsToAverage1: {numCalsToAverage1}, numCalsToAverage2: {numCalsToAverage2}, numCalsToAverage3: {numCalsToAverage3})");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(System.Byte numCalsToAverage0, System.Byte numCalsToAverage1, System.Byte numCalsToAverage2, System.Byte numCalsToAverage3)
        {
            if (!IsSupported) { throw new PiccoloProtocolCommandException("Command not supported"); }
            // Byte arguments always fall within 0..255, so these checks never throw here.
            numCalsToAverage0.ThrowIfOutOfBounds("numCalsToAverage0", 0, 255);
            numCalsToAverage1.ThrowIfOutOfBounds("numCalsToAverage1", 0, 255);
            numCalsToAverage2.ThrowIfOutOfBounds("numCalsToAverage2", 0, 255);
            numCalsToAverage3.ThrowIfOutOfBounds("numCalsToAverage3", 0, 255);
            _logger?.Debug($"Creating AudStartAdcCalibrationV3(numCalsToAverage0: {numCalsToAverage0}, numCalsToAverage1: {numCalsToAverage1}, numCalsToAverage2: {numCalsToAverage2}, numCalsToAverage3: {numCalsToAverage3})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)AudStartAdcCalibrationV3Command.ServiceId, AudStartAdcCalibrationV3Command.ToBytes(numCalsToAverage0, numCalsToAverage1, numCalsToAverage2, numCalsToAverage3), _isProgrammingLockRequired);
        }

        /// <summary>
        /// ToBytes, for AudStartAdcCalibrationV3Command, is used for generating a byte encoding of the parameters. 
        /// </summary>
        /// <param name="numCalsToAverage0">
        /// Number of iterations to be averaged for dBrms value
        ///</param>
        /// <param name="numCalsToAverage1">
        /// Number of iterations to be averaged for WPECPower value
        ///</param>
        /// <param name="numCalsToAverage2">
        /// Number of iterations to be averaged for FFTPower value
        ///</param>
        /// <param name="numCalsToAverage3">
        /// Number of iterations to be averaged for dBrmsOutputPath value
        ///</param>
        public static System.Collections.Generic.IReadOnlyList<byte> ToBytes(System.Byte numCalsToAverage0, System.Byte numCalsToAverage1, System.Byte numCalsToAverage2, System.Byte numCalsToAverage3)
        {
            var payload = new System.Collections.Generic.List<byte>() { 0x11, 0x11 };
            // The wire layout is the same as V2: offset 4 covers the four average bytes, for 7
            // bytes in total.
            System.Byte offsetNextSubcommand = 0x04; // plus.. for this subcommand
            payload.Add(offsetNextSubcommand);
            payload.AddRange(numCalsToAverage0.ToBigEndianBytes(1));
            payload.AddRange(numCalsToAverage1.ToBigEndianBytes(1));
            payload.AddRange(numCalsToAverage2.ToBigEndianBytes(1));
            payload.AddRange(numCalsToAverage3.ToBigEndianBytes(1));
            return payload;
        }

        /// <summary>
        /// FromBytes, for AudStartAdcCalibrationV3Command, is used for deserializing a byte encoding to a set of individual parameters.
        /// </summary>
        public static (
            System.Byte offsetNextSubcommand,
            System.Byte numCalsToAverage0,
            System.Byte numCalsToAverage1,
            System.Byte numCalsToAverage2,
            System.Byte numCalsToAverage3
        ) FromBytes(System.ArraySegment<byte> bytes, out System.ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != AudStartAdcCalibrationV3Command.CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            if (bytes.Array[bytes.Offset + 1] != AudStartAdcCalibrationV3Command.SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }
            System.Byte offsetNextSubcommand = bytes.Array[bytes.Offset + 2];
            // Unlike V2, a short segment reads missing counts as 0 instead of indexing past the
            // end. Bytes 0..2 must still be present.
            System.Byte numCalsToAverage0 = bytes.Count < 4 ? (byte)0 : bytes.Array[bytes.Offset + 3];
            System.Byte numCalsToAverage1 = bytes.Count < 5 ? (byte)0 : bytes.Array[bytes.Offset + 4];
            System.Byte numCalsToAverage2 = bytes.Count < 6 ? (byte)0 : bytes.Array[bytes.Offset + 5];
            System.Byte numCalsToAverage3 = bytes.Count < 7 ? (byte)0 : bytes.Array[bytes.Offset + 6];
            // The next subcommand starts 3 + offset bytes in. With offset 4, the remainder begins
            // at byte 7.
            remainingBytes = bytes.Count > offsetNextSubcommand + 3 ? bytes.Skip(offsetNextSubcommand + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (offsetNextSubcommand, numCalsToAverage0, numCalsToAverage1, numCalsToAverage2, numCalsToAverage3);
        }
    }
}
