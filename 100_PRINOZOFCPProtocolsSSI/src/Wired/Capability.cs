/*
 * Defines a protocol capability as a value identified only by its text name. It also supplies a
 * list of well-known capabilities as static fields. Commands check for these by calling Contains
 * on a HashSet<Capability>, so Equals and GetHashCode together decide whether a device is treated
 * as supporting a command. Two instances with the same name are interchangeable wherever they are
 * compared, and the name doubles as the display text returned by ToString.
 */
using System;
using System.Collections.ObjectModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    /// <summary>
    /// Unique tags about the capabilities a protocol has. Used with 
    /// <see cref="CapabilityConstrainedCommandCollection"/>
    /// </summary>
    /// <remarks>
    /// While this type is immutable, the entire type is not marked as read-only, 
    /// because it would cause the C# compiler to copy this value for each usage, 
    /// which is an implementation detail that should be avoided.
    /// </remarks>
    public struct Capability : IEquatable<Capability>
    {
        /// <summary>
        /// Null only for default(Capability), since the constructor accepts any string. Such a
        /// value equals other defaults, hashes to 0 and prints as null.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// No validation is done, so any string, including null or the name of an existing
        /// capability, is accepted. Equality is by name, so new Capability("Read Buffer") is
        /// indistinguishable from Read.
        /// </summary>
        public Capability(string name)
        {
            Name = name;
        }

        #region well known capabilities

        /// <summary>
        /// Each constant's identity is its string, not its field. A new constant must use text no
        /// other constant uses, or the two would match each other in every capability set. Changing
        /// the text of an existing one changes which capabilities compare equal to it.
        /// </summary>
        public static readonly Capability NoOp = new Capability("No OP");
        public static readonly Capability Read = new Capability("Read Buffer");
        public static readonly Capability Write = new Capability("Write Buffer");
        public static readonly Capability Reset = new Capability("Reboot Device");
        public static readonly Capability BlockChecksum = new Capability("Block Checksum");
        public static readonly Capability DspEnable = new Capability("Toggle DSP Enabled");
        public static readonly Capability CallSubprogram = new Capability("Call Subprogram");
        public static readonly Capability EnableOutput = new Capability("Toggle Speaker Output");
        public static readonly Capability EnableFittingSession = new Capability("Toggle Fitting Session Flag");
        public static readonly Capability RefreshMemory = new Capability("Refresh Memory");
        public static readonly Capability ToggleSine = new Capability("Toggle Sine Generator");
        public static readonly Capability PlayIndicator = new Capability("Play Indicator");
        public static readonly Capability CopyMemory = new Capability("Copy Memory via parameters");
        public static readonly Capability RwBlock = new Capability("Swap EEPROM and RAM");
        public static readonly Capability RealTimeData = new Capability("Real Time Data");
        public static readonly Capability SetParameters = new Capability("Set Parameters");
        public static readonly Capability SetUI = new Capability("Set User Interface");
        public static readonly Capability GetReceiverId = new Capability("Get Receiver ID");
        public static Capability StartReceiverId = new Capability("Start Receiver ID");
        public static readonly Capability Reinitialize = new Capability("Reinitialize firmware");
        public static readonly Capability DataLog = new Capability("Data Log");
        public static readonly Capability SelfDiagnostics = new Capability("Self Diagnostics");
        public static readonly Capability StartTone = new Capability("Start Tone");
        public static readonly Capability UpdateTone = new Capability("Update Tone Level");
        public static readonly Capability StartToneSequence = new Capability("Tone Sequence");
        public static readonly Capability ClearFBC = new Capability("Clear Feedback Canceller Initialization");
        public static readonly Capability StartFBCInit = new Capability("Start Feedback Canceller Initialization");
        public static readonly Capability ReadWriteChecksum = new Capability("Read/Write Checksum");
        public static readonly Capability RealEarMeasurements = new Capability("Real Ear Measurements");
        public static readonly Capability ReadWriteChecksum2 = new Capability("Read/Write Checksum 2");
        public static readonly Capability StopBetaCoefficientsAdaptation = new Capability("Stop Beta Coefficients Adaptation");
        public static readonly Capability RwBlock2 = new Capability("RW Block Group 2");
        public static readonly Capability RwBlock3 = new Capability("RW Block Group 3");
        public static readonly Capability RwBlock4 = new Capability("RW Block Group 4");
        public static readonly Capability NfmiTest = new Capability("NFMI Test Command");
        public static readonly Capability ImuCommand = new Capability("IMU Command");
        public static readonly Capability ToggleBluetoothPairingMode = new Capability("Toggle Bluetooth Pairing Mode");
        public static readonly Capability SendFirmwareVersion = new Capability("Send Firmware Version");
        public static readonly Capability RFEnable = new Capability("RF Enable");
        public static readonly Capability WirelessRefresh = new Capability("Refresh Wireless Info");
        public static readonly Capability SparseWrite = new Capability("Sparse Write");
        public static readonly Capability RadioCommands = new Capability("Radio Commands");
        public static readonly Capability StartHighSpeedMode = new Capability("Start High Speed Mode");
        public static readonly Capability StartIPhoneHighSpeedMode = new Capability("Start iPhone High Speed Mode");
        public static readonly Capability RoxoVerifyEeprom = new Capability("Verify EEPROM");
        public static readonly Capability RoxoReadFastLogMean = new Capability("Read Fast Log Mean Value");
        public static readonly Capability RoxoReadAllFastLogMeans = new Capability("Read All Fast Log Mean Values");
        public static readonly Capability RoxoGetVolume = new Capability("Get Volume");
        public static readonly Capability RoxoSetVolume = new Capability("Set Volume");
        public static readonly Capability RoxoToggleNoise = new Capability("Toggle White Noise");
        public static readonly Capability RoxoPulseTones = new Capability("Generate Sine Tone Bursts");
        public static readonly Capability RoxoCaptureSpectrum = new Capability("Capture Spectrum");
        public static readonly Capability RoxoRealTimeStreaming = new Capability("Real Time Streaming");
        public static readonly Capability RoxoFbcAbort = new Capability("Abort Feedback Canceller Initialization");
        public static readonly Capability RoxoRealTimeDataV2 = new Capability("Real Time Data Version 2");
        public static readonly Capability RoxoEepromChecksums = new Capability("EEPROM Checksums");
        public static readonly Capability RoxoVoiceIndicators = new Capability("Voice Indicators");
        public static readonly Capability RoxoEventDemo = new Capability("Indicator Event Indexes");
        public static readonly Capability RoxoRealTimeDataV3 = new Capability("Real Time Data Version 3");

        /// <summary>
        /// Radio-test capabilities follow the same rule: the quoted text is both the identity and
        /// the display name, so it must stay unique across the whole list.
        /// </summary>
        public static readonly Capability RFReadRegisters = new Capability("RF Read Registers");
        public static readonly Capability RFWriteRegisters = new Capability("RF Write Registers");
        public static readonly Capability RFEnableOscillatorLogging = new Capability("RF Enable Oscillator Logging");
        public static readonly Capability RFGetOscillatorLogs = new Capability("RF Get oscillator Logs");
        public static readonly Capability RFTrimAndTune = new Capability("RF Trim And Tune");
        public static readonly Capability RFTransmitBitErrorRate = new Capability("RF Transmit Bit Error Rate");
        public static readonly Capability RFReceiveBitErrorRate = new Capability("RF Receive Bit Error Rate");
        public static readonly Capability RFStartEchoBitErrorRate = new Capability("RF Echo Bit Error Rate");
        public static readonly Capability RFStopBitErrorRate = new Capability("RF Stop Bit Error Rate");
        public static readonly Capability RFPlayContinuousWaveTone = new Capability("RF Start Continuous Wave Tone");
        public static readonly Capability RFStopContinuousWaveTone = new Capability("RF Stop Continuous Wave Tone");
        public static readonly Capability RFContinuousWaveTimedExtended = new Capability("RF Continuous Wave Timed Extended");
        public static readonly Capability RFMfgTest = new Capability("RF Mfg Test");
        public static readonly Capability RFProtocolActive = new Capability("RF Protocol Active");
        public static readonly Capability RFGetRssiTestResults = new Capability("RF Get RSSI Test Results");
        public static readonly Capability SPITest = new Capability("SPI Test");

        /// <summary>
        /// These names carry no NFMI prefix in their text. Any future capability text has to avoid
        /// colliding with them, such as a second "Start BER Test".
        /// </summary>
        public static readonly Capability NfmiStartCarrierDetectionTest = new Capability("Start Carrier Detection Test");
        public static readonly Capability NfmiGetCarrierDetectionTestResults = new Capability("Get Carrier Detection Test Results");
        public static readonly Capability NfmiSetTestParameters = new Capability("Set Test Parameters");
        public static readonly Capability NfmiStartBerTest = new Capability("Start BER Test");
        public static readonly Capability NfmiStopBerTest = new Capability("Stop BER Test");
        public static readonly Capability NfmiGetBerTestResults = new Capability("Get BER Test Results");
        public static readonly Capability NfmiGetRadioInfo = new Capability("Get Radio Information");
        public static readonly Capability NfmiStartRssiValuesCommand = new Capability("Start RSSI Value Collection");
        public static readonly Capability NfmiGetRssiResults = new Capability("Get RSSI Values");
        public static readonly Capability NfmiEnableWireless = new Capability("NFMI Enable Wireless");
        public static readonly Capability NfmiStartAudioQualityTest = new Capability("Start Audio Quality Test");
        public static readonly Capability NfmiGetAudioQualityTestResults = new Capability("Get Audio Quality Test Results");
        public static readonly Capability NfmiGetStatus = new Capability("Get NFMI Status");
        public static readonly Capability NfmiStartAudioStreamTest = new Capability("Start Audio Stream Test");
        public static readonly Capability NfmiStopAudioStreamTest = new Capability("Stop Audio Stream Test");

        /// <summary>
        /// Last of the well-known set. Capabilities not listed here can still be made at runtime
        /// with the constructor and will compare by name like these.
        /// </summary>
        public static readonly Capability ImuParameterConfigurationSupport = new Capability("IMU Manufacturing Configuration Support");
        public static readonly Capability ImuGetReadingsSupport = new Capability("IMU Get Readings Support");
        
        #endregion

        /// <summary>
        /// Uses string ==, an ordinal, case-sensitive comparison. "read buffer" does not equal
        /// Read, and two null names are equal.
        /// </summary>
        public bool Equals(Capability other)
        {
            return Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            // A null argument and any object that is not a boxed Capability both give false. Only
            // a boxed Capability reaches the name comparison.
            if (obj == null)
            {
                return false;
            }
            return obj is Capability && Equals((Capability)obj);
        }

        public override int GetHashCode()
        {
            // A null name hashes to 0 instead of throwing, so default values can still be stored
            // in a HashSet or used as keys.
            if (Name == null)
            {
                return 0;
            }

            // Equal names produce equal hashes, which keeps hashing consistent with Equals. String
            // hashes are not guaranteed stable between processes, so this value should not be
            // stored or sent.
            return Name.GetHashCode();
        }

        /// <summary>
        /// Both operators defer to Equals(Capability), so == and Equals always agree.
        /// default(Capability) == NoOp is false because null differs from "No OP".
        /// </summary>
        public static bool operator ==(Capability left, Capability right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Capability left, Capability right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Returns the raw name, which is null for a default value.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
