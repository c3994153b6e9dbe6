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
    /// The Start Applet Diagnostic Command (starting with AER) will allow a client to start supported diagnostic applets, &lt;br /&gt;&#xD;
    ///while device is in _HFS.05 - Test Diagnostics Verification Subsession_. (Reference: DOC113.001.512 - COS HFS Test Specification)&lt;br /&gt;&#xD;
    ///&lt;br/&gt;&#xD;
    ///&lt;br/&gt;&#xD;
    /// **Semantics**&lt;br /&gt;&#xD;
    ///&lt;ul&gt;&#xD;
    /// &lt;li&gt;_Applets_: \&lt;br/&gt;&#xD;
    ///  `CWD_STAR`: &lt;br /&gt;&#xD;
    ///   Command Reference: DOC114.000.577&lt;br /&gt;&#xD;
    ///   Applet Reference: DOC114.001.576&lt;br /&gt;&#xD;
    ///   **DOC114.001.576 - AUDIO Applet Cirrus Wind Detection (CWD)**&lt;br /&gt;&#xD;
    ///   **DOC114.000.597 - AUDIO Protocol Design Specification Part 2 Audio Applets**&lt;br /&gt;&#xD;
    ///            If `status != STATUS_OK` then (probably) very bad things&lt;br /&gt;&#xD;
    ///            &lt;br /&gt;&#xD;
    ///            _Profiling_&lt;br /&gt;&#xD;
    ///            For profiling applets check for the following procedure returns:&lt;br /&gt;&#xD;
    ///            SET_STATE - applet inactive&lt;br /&gt;&#xD;
    ///            RECEIVE_FRAME - The `ReceiveFrameProcedure` was executed to receive a frame. Data loss may have occured.&lt;br /&gt;&#xD;
    ///            DSP_PROCESSING - DSP processing for current frame&lt;br /&gt;&#xD;
    ///            MEM_MANAGEMENT - The previous `ReceiveFrameProcedure` was executed, but the applet wasn&apos;t finished and consequently, new DSP__ instruction have to be execute&lt;br /&gt;&#xD;
    ///            Procedures' execution times are stored up to 25 consecutive applet execution runs.&lt;br/&gt;&#xD;
    ///&lt;/li&gt;&#xD;
    ///&lt;/ul&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///_See_: &lt;br /&gt;&#xD;
    ///**DOC113.001.512 - COS HFS Test Specification** - Section 7.4&lt;br /&gt;&#xD;
    ///**DOC115.001.01 - COS Firmware Design Specification Part 1 Section C  (APU Applets)** - Sections 7.2 and 7.3&lt;br /&gt;&#xD;
    ///**DOC115.000.578 - COS Audio Protocol Specification** - Sections 7.2 and 7.3&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///_Protocol Specification_ &#xD;
    ///| Data | Byte Order | Type | Value | Description |&#xD;
    ///|------|------------|------|-------|-------------|&#xD;
    ///| `Service ID` | BE | `uint8` | 0x02 | ISS Control |&#xD;
    ///| `Command ID` | BE | `uint8` | 0x11 | Audio |&#xD;
    ///| `Sub-Command ID` | BE | `uint8` | 0x0C | Start Applet |&#xD;
    ///| `Offset to next subcommand` | BE | `uint8` |  | Length of sub-command including `Offset to next subcommand` bytes |&#xD;
    ///| `AppletID` | BE | `uint16` | 0x00XX | Applet ID type  &lt;br /&gt;0x0000 - NULL -  RESERVED (use by profiling to indicate no Applet running)&lt;br /&gt;0x0001 - CWD_STAR&lt;br /&gt;0x0002 - SWR_ANALYSIS&lt;br /&gt;0x0003 - ASA&lt;br /&gt;0x0004 - ADVM&lt;br /&gt;0x0005 - MLNR_SPEECH&lt;br /&gt;0x0006 - PROFILING&lt;br /&gt;0x0007 - ARTF_DET_REJ&lt;br /&gt;|&#xD;
    ///| `Argument` | BE | `uint8` | 0x00 - 0xFF | Time arg for certain applets like: `Profiling`, `ADVM` |&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///_Response Fields_ &#xD;
    ///| Data | Value | Description |&#xD;
    ///|------|-------|-------------|&#xD;
    ///| | 0x00 | OK |&#xD;
    ///| | 0x01 | Out of applet space available to allocate |&#xD;
    ///| | 0x02 | One shot Applet ( ASA, ADVM, or MLNRSpeech ) could not be started because DSP was locked|&#xD;
    ///| | 0x03 | The one shot applet time argument was out of the defined range |&#xD;
    ///| | 0x04 | Attempting to start Profiling Applet when another applet is already active. Only one applet (CWDStar, SWRAnalysis, or Artifact Detection) may be active at a time |&#xD;
    ///| | 0x05 | The applet __ID sent in is not valid  |&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///_Notes_&#xD;
    ///&lt;br /&gt;&#xD;
    ///1. Currently the commands on receipt will do its best to start the applet with whatever is provided.&lt;br /&gt;&#xD;
    ///2. The parser can handle more than one applet command at a time, &lt;br /&gt;&#xD;
    ///    but the response will contain the status of the last Applet in the message.  If certain applets are not able to be started,&lt;br /&gt;&#xD;
    ///     check the `queStatus `field in the Profiling Data. &lt;br /&gt;&#xD;
    ///3. Only one Applet may be active at a time. All other applets will need to stop prior to starting a new applet.&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///_Example_&lt;br /&gt;&#xD;
    ///StartAppletV1( id = AudioApplet.CWD_STAR, arg = 0 )&lt;br /&gt;&#xD;
    ///   Start CWD applet analyzing wind on both microphones when applet is run.&lt;br /&gt;&#xD;
    /// StartAppletV1( id = AudioApplet.SWR_ANALYSIS, arg = 0 )&lt;br /&gt;&#xD;
    ///   Start Speech to wind ratio analysis of microphone signals&lt;br /&gt;&#xD;
    /// StartAppletV1( id = AudioApplet.ASA, arg = 0, 100 , 5 means 500ms @ 200Hz )&lt;br /&gt;&#xD;
    ///   Start auditory scene analysis applet with argument of 100. &lt;br /&gt;&#xD;
    /// StartAppletV1( id = AudioApplet.ADVM_, arg = 0, 400, 4 means 800ms @ 200Hz )&lt;br /&gt;&#xD;
    ///   Start ADVM_ applet with argument of 400 which means 800ms of stationary data&lt;br /&gt;&#xD;
    /// StartAppletV1( id = AudioApplet.MLNR_Speech, arg = 0, 100 )&lt;br /&gt;&#xD;
    ///   Start MLNR applet with argument of 100.  &lt;br /&gt;&#xD;
    /// StartAppletV1( id = AudioApplet.PROFILING, arg = 0 )&lt;br /&gt;&#xD;
    ///   Start Profiling Applet with argument of 0, which will collect profiling stats indefinitely &lt;br /&gt;&#xD;
    /// StartAppletV1( id = AudioApplet.PROFILING, arg = 1 )&lt;br /&gt;&#xD;
    ///   Start Profiling Applet with argument of 1, which will collect profiling stats for 1 second until the applet auto-stops &lt;br /&gt;&#xD;
    /// StartAppletV1( id = AudioApplet.ARTF_DET_REJ, arg = 0 )&lt;br /&gt;&#xD;
    ///   Start Artifact Detection Applet to monitor the AUX microphone for impulse noise from stimuli or environment, 0 = no messaging ISS alert&lt;br /&gt;&#xD;
    /// &lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///at the time of the profiling and through out so that analysis may take place post experiment with better accuracy.&lt;br /&gt;&#xD;
    ///7. Profiling Applet starts reporting on the &quot;current&quot; N stats once the N sample history table is filled  &lt;br /&gt;&#xD;
    ///&lt;br /&gt;&#xD;
    ///</summary>
    internal class AudStartAppletV1Command : IAudStartAppletV1Command, IIsSupportedCommand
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
        public static System.Byte SubcmdId { get; } = 0x0C;



        public const int CapabilityBitIndex = 12;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Unlike the calibration commands, starting an applet requires the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public AudStartAppletV1Command(IPiccoloCommandProcessor commandProcessor, System.Collections.Generic.ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Support is decided once, at construction, from the capabilities passed in.
            this.IsSupported = capabilities.Contains(AudStartAppletV1Command.CapabilityBitIndex);
        }

        public Task StartAppletAsync(AudioApplets id, System.Byte arg)
        {
            var command = CreateCommand(id, arg);
            _logger?.Debug($"Executing AudStartAppletV1(id: AudioApplets.{id}, arg: {arg})");
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(AudioApplets id, System.Byte arg)
        {
            if (!IsSupported) { throw new PiccoloProtocolCommandException("Command not supported"); }
            // A byte argument always falls within 0..255, so this check never throws.
            arg.ThrowIfOutOfBounds("arg", 0, 255);
            _logger?.Debug($"Creating AudStartAppletV1(id: AudioApplets.{id}, arg: {arg})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)AudStartAppletV1Command.ServiceId, AudStartAppletV1Command.ToBytes(id, arg), _isProgrammingLockRequired);
        }

        /// <summary>
        /// ToBytes, for AudStartAppletV1Command, is used for generating a byte encoding of the parameters. 
        /// </summary>
        /// <param name="id">
        /// Applet ID type  &lt;br /&gt;0x0000 - NULL -  RESERVED (use by profiling to indicate no Applet running)&lt;br /&gt;0x0001 - CWD_STAR&lt;br /&gt;0x0002 - SWR_ANALYSIS&lt;br /&gt;0x0003 - ASA&lt;br /&gt;0x0004 - ADVM&lt;br /&gt;0x0005 - MLNR_SPEECH&lt;br /&gt;0x0006 - PROFILING&lt;br /&gt;0x0007 - ARTF_DET_REJ&lt;br /&gt;&lt;br /&gt;
        ///</param>
        /// <param name="arg">
        /// Time arg for certain applets like: `Profiling`, `ADVM`&lt;br /&gt;&lt;br /&gt;
        ///</param>
        public static System.Collections.Generic.IReadOnlyList<byte> ToBytes(AudioApplets id, System.Byte arg)
        {
            var payload = new System.Collections.Generic.List<byte>() { 0x11, 0x0C };
            // Offset 3 covers the 2-byte applet id plus the 1-byte argument, for 6 bytes in total.
            // For example, PROFILING with arg 1 encodes as 11 0C 03 00 06 01.
            System.Byte offsetNextSubcommand = 3; // plus.. for this subcommand
            payload.Add(offsetNextSubcommand);
            // The applet id is written as big-endian 16 bits, so enum values must fit in 0..65535.
            payload.AddRange(((int)id).ToBigEndianBytes(2));
            payload.AddRange(arg.ToBigEndianBytes(1));
            return payload;
        }

        /// <summary>
        /// FromBytes, for AudStartAppletV1Command, is used for deserializing a byte encoding to a set of individual parameters.
        /// </summary>
        public static (
            System.Byte offsetNextSubcommand,
            AudioApplets id,
            System.Byte arg
        ) FromBytes(System.ArraySegment<byte> bytes, out System.ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != AudStartAppletV1Command.CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            if (bytes.Array[bytes.Offset + 1] != AudStartAppletV1Command.SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }
            System.Byte offsetNextSubcommand = bytes.Array[bytes.Offset + 2];
            // A segment too short to hold the id decodes as applet 0, which is the reserved NULL
            // id.
            AudioApplets id = (AudioApplets)(bytes.Count >= 5 ? bytes.GetUInt16(3) : 0);
            // A missing argument byte decodes as 0.
            System.Byte arg = bytes.Count < 6 ? (byte)0 : bytes.Array[bytes.Offset + 5];
            // The next subcommand starts 3 + offset bytes in. With offset 3, the remainder begins
            // at byte 6.
            remainingBytes = bytes.Count > offsetNextSubcommand + 3 ? bytes.Skip(offsetNextSubcommand + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (offsetNextSubcommand, id, arg);
        }
    }
}
