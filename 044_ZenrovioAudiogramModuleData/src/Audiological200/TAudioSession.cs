using System.Runtime.InteropServices;

namespace Zenrovio.AudiogramModule.Data.Audiological200
{
    // The audiogram session record of the 200 format, as the office system stores it: 36128 bytes
    // of 16-bit words. The layout is the one DataConverter200 and CTAudioSession200 address by
    // byte offset (tone threshold audiograms at 0, MCL at 8028, UCL at 10704, ..., speech UCL at
    // 32744); the structs let readers such as the raw-data audiogram parser reach the same words
    // by name through Marshal.PtrToStructure.

    /// <summary>Output the signal was presented through.</summary>
    public enum TSignalOutput : short
    {
        /// <summary>No output: the value an empty record holds.</summary>
        soEmpty = 1,
        soPhones = 2,
        soESLeft = 3,
        soESRight = 4,
        soESBinaural = 5,
        soESTip = 6,
        soBCLeft = 7,
        soBCRight = 8,
        soBCBoth = 9,
        soBinaural = 10,
        soTEN = 11,
        soConventTEN = 12
    }

    /// <summary>Stimulus type; a larger value is a later, preferred kind of measurement.</summary>
    public enum TSignalType : short
    {
        /// <summary>No signal: the value an empty record holds.</summary>
        stEmpty = 1,
        stSine = 2,
        stPulse = 3,
        stWarble = 4,
        stNarrowBand = 5,
        stSpeech = 6
    }

    public enum TPointStatus : short
    {
        /// <summary>No point: the value an empty record holds.</summary>
        psEmpty = 1,
        psActive = 2,
        psInactive = 3,
        psNoResponse = 4,
        psRisky = 5,
        psClinicalIndicated = 6
    }

    public enum TdBWeighting : short
    {
        dBWEmpty = 1,
        dBWHL = 2,
        dBWSPL = 3,
        dBWA = 4,
        dBWLin = 5
    }

    /// <summary>
    /// The 206-byte measuring condition: 34 words shared with the 100 format, then the 200
    /// format's further words (the word list name at byte 172).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TMeasCond
    {
        public TSignalType SignalType1, SignalType2;
        public short WarbleModFreq1, WarbleModFreq2, WarbleModSize1, WarbleModSize2;
        public short AUXParm1, AUXParm2;
        public TSignalOutput SignalOutput1, SignalOutput2;
        public short PresentType1, PresentType2;
        public short PulseModFreq1, PulseModFreq2, PulseDutyCycle1, PulseDutyCycle2;
        public short AMModSize1, AMModSize2, FMModSize1, FMModSize2;
        public short OnTime1, OnTime2, OffTime1, OffTime2, SiSiParm1, SiSiParm2;
        public short TransType1, TransType2, TransCalStand1, TransCalStand2;
        public TdBWeighting dBWeighting1, dBWeighting2;
        public short Condition1, Condition2;

        /// <summary>Bytes 68 to 206 as raw words; the word list name is words 52 to 67.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 69)]
        public short[] Extension;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TTonePoint { public short Freq1, Intensity1, Freq2, Intensity2; public TPointStatus Status; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TDLIPoint { public short Freq1, Intensity1, Freq2, Intensity2, ModSize; public TPointStatus Status; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TDLFPoint { public short Freq1, Intensity1, Freq2, Intensity2, ModSize; public TPointStatus Status; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSiSiPoint { public short Freq1, Intensity1, Freq2, Intensity2, ModSize, NOFHits, NOFIncrements; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TDecayPoint { public short Freq1, Intensity1, Freq2, Intensity2, StartTimeSec, EndTimeSec; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSpeechPoint { public short Intensity1, Intensity2, ScorePct, Words; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TToneTHRAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TTonePoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TToneMCLAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TTonePoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TToneUCLAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TTonePoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TABLBAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 192)] public TTonePoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TStengerAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TTonePoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TDLIAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TDLIPoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TDLFAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TDLFPoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSiSiAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TSiSiPoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TDecayAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)] public TDecayPoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSpeechDLAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TSpeechPoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSpeechSRTAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TSpeechPoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSpeechMCLAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public TSpeechPoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSpeechUCLAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public TSpeechPoint[] Curve; }

    /// <summary>
    /// The whole session record; the words after the last speech audiogram (35312 to 36128) are
    /// not read by this program.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2, Size = SessionSize)]
    public struct TAudioSession
    {
        public const int SessionSize = 36128;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)] public TToneTHRAudiogram[] ToneTHRAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public TToneMCLAudiogram[] ToneMCLAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public TToneUCLAudiogram[] ToneUCLAudiogram;
        public TABLBAudiogram ABLBAudiogram;
        public TStengerAudiogram StengerAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public TDLIAudiogram[] DLIAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public TDLFAudiogram[] DLFAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public TSiSiAudiogram[] SiSiAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public TDecayAudiogram[] DecayAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public TSpeechDLAudiogram[] SpeechDLAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public TSpeechSRTAudiogram[] SpeechSRTAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public TSpeechMCLAudiogram[] SpeechMCLAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public TSpeechUCLAudiogram[] SpeechUCLAudiogram;
    }
}
