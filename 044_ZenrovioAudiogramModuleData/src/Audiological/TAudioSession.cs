/*
 * Describes the 100-format session record as sequential structs of 16-bit words. Pack = 2 adds no
 * padding, so each field's byte offset is the sum of the sizes before it. Point structs nest in
 * audiogram structs (a measuring condition, then a fixed curve array), and those nest in
 * TAudioSession. The marshaller moves each ByValArray field as exactly SizeConst elements, so
 * changing a count moves every later field.
 */
using System.Runtime.InteropServices;

using Zenrovio.AudiogramModule.Data.Audiological200;

namespace Zenrovio.AudiogramModule.Data.Audiological
{
    // The audiogram session record of the older 100 format: the same audiograms as the 200 format
    // with a 68-byte measuring condition, six tone threshold audiograms and 12-point speech
    // curves, at the offsets CTAudioSession fills. The value enums are the 200 format's, so that a
    // record converts field by field.

    /// <summary>The 68-byte measuring condition.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TMeasCond
    {
        /// <summary>
        /// The enum fields are the 200 format's short enums, so each takes one word like the short
        /// fields: 34 words in all, 2 × 34 = 68 bytes.
        /// </summary>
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
        /// <summary>
        /// The struct ends here; it has no Extension array like the 200 format's, which is why the
        /// measuring condition is 68 bytes here and 206 there.
        /// </summary>
        public short Condition1, Condition2;
    }

    /// <summary>
    /// Five words, 10 bytes per point. Status uses the 200 format's TPointStatus, where 1 marks an
    /// empty point.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TTonePoint { public short Freq1, Intensity1, Freq2, Intensity2; public TPointStatus Status; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TDLIPoint { public short Freq1, Intensity1, Freq2, Intensity2, ModSize; public TPointStatus Status; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TDLFPoint { public short Freq1, Intensity1, Freq2, Intensity2, ModSize; public TPointStatus Status; }

    /// <summary>
    /// Seven words, 14 bytes per point; it has no Status word.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSiSiPoint { public short Freq1, Intensity1, Freq2, Intensity2, ModSize, NOFHits, NOFIncrements; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TDecayPoint { public short Freq1, Intensity1, Freq2, Intensity2, StartTimeSec, EndTimeSec; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSpeechPoint { public short Intensity1, Intensity2, ScorePct, Words; }

    /// <summary>
    /// Each tone audiogram is 68 + 24 × 10 = 308 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TToneTHRAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TTonePoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TToneMCLAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TTonePoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TToneUCLAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TTonePoint[] Curve; }

    /// <summary>
    /// The largest curve: 68 + 192 × 10 = 1988 bytes.
    /// </summary>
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

    /// <summary>
    /// 68 + 50 × 12 = 668 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TDecayAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)] public TDecayPoint[] Curve; }

    /// <summary>
    /// A 24-point speech curve: 68 + 24 × 8 = 260 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSpeechDLAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TSpeechPoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSpeechSRTAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public TSpeechPoint[] Curve; }

    /// <summary>
    /// A single point: 68 + 8 = 76 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSpeechMCLAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public TSpeechPoint[] Curve; }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TSpeechUCLAudiogram { public TMeasCond MeasCond; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public TSpeechPoint[] Curve; }

    /// <summary>
    /// Without a Size attribute, the record's size is the sum of its fields, 19472 bytes. For
    /// example, ToneMCLAudiogram starts at 6 × 308 = 1848 and ToneUCLAudiogram at 3696.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TAudioSession
    {
        /// <summary>
        /// Six threshold audiograms, against 18 in the 200 format, so every later offset differs
        /// between the two formats.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public TToneTHRAudiogram[] ToneTHRAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public TToneMCLAudiogram[] ToneMCLAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public TToneUCLAudiogram[] ToneUCLAudiogram;
        /// <summary>
        /// At 3 × 1848 = 5544; StengerAudiogram follows at 7532 and DLIAudiogram at 7840.
        /// </summary>
        public TABLBAudiogram ABLBAudiogram;
        public TStengerAudiogram StengerAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public TDLIAudiogram[] DLIAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public TDLFAudiogram[] DLFAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public TSiSiAudiogram[] SiSiAudiogram;
        /// <summary>
        /// At 10072, after DLF (8552) and SiSi (9264); two decay audiograms take 1336 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public TDecayAudiogram[] DecayAudiogram;
        /// <summary>
        /// At 11408; the SRT block follows at 14528, 12 × 260 bytes later.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public TSpeechDLAudiogram[] SpeechDLAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public TSpeechSRTAudiogram[] SpeechSRTAudiogram;
        /// <summary>
        /// At 17648; SpeechUCLAudiogram follows at 18560 and ends the record at 19472.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public TSpeechMCLAudiogram[] SpeechMCLAudiogram;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public TSpeechUCLAudiogram[] SpeechUCLAudiogram;
    }
}
