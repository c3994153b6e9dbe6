/*
 * Resets a raw session block to its empty state in place. The block is a chain of records at fixed
 * byte offsets, each a 206-byte header followed by fixed-stride points. InitData walks the record
 * groups in layout order. For each record, InitPoints fills the points with DataFlag, adding a
 * trailing 1 in the audiogram-style groups, and InitHeader writes 1, DataFlag or 0 into fixed
 * header fields and zeroes the word-list name. No state is kept between calls, and the dispose
 * pattern releases nothing.
 */
using System;

namespace Zenrovio.AudiogramModule.Data;

public unsafe class CTAudioSession200 : IDisposable
{
    private const short DataFlag = -32767;

    /// <summary>
    /// Each group starts where the previous one ends. For example, 18 audiogram records of 446
    /// bytes end at 8028, and six left-ear records (6 × 446 = 2676) end at 10704.
    /// </summary>
    private const int LeftEarOffset = 8028;
    private const int BBEarOffsetRight = 10704;
    private const int AccuGramOffset = 13380;
    private const int BoneCondOffset = 15506;
    private const int SPLOffset = 15952;
    private const int ThreeDOffset = 16940;
    private const int LoopFollowOffset = 17928;
    private const int NoiseSuppressionOffset = 19012;
    private const int OAEOffsetRight = 20624;
    private const int OAEOffsetLeft = 25400;
    private const int TEOAEOffsetRight = 30176;
    private const int TEOAEOffsetLeft = 32744;

    /// <summary>
    /// Each record size is HeaderSize plus points times stride. For example, 206 + 24 × 10 = 446,
    /// and 206 + 24 × 12 = 494.
    /// </summary>
    private const int AudiogramSize = 446;
    private const int SPLSize = 494;
    private const int LoopFollowSize = 542;
    private const int NoiseSuppressionSize = 806;
    private const int OAESize = 398;
    private const int TEOAESize = 214;

    private const int HeaderSize = 206;
    private const int WordListNameOffset = 172;

    private static readonly int[] SetFieldOffsets = { 32, 34, 12, 14, 64, 66, 60, 62, 20, 22, 16, 18, 0, 2, 56, 58, 52, 54 };
    private static readonly int[] FlagFieldOffsets = { 36, 38, 44, 46, 40, 42, 28, 30, 24, 26, 48, 50, 4, 6, 8, 10 };
    private static readonly int[] ClearedFieldOffsets = { 70, 104, 170, 204 };

    public CTAudioSession200()
    {
    }

    private void DisposeManaged()
    {
    }

    /// <summary>
    /// The block must span at least 35312 bytes, which is TEOAEOffsetLeft 32744 + 12 × 214. No
    /// length is checked before writing.
    /// </summary>
    public void InitData(Audiological200.TAudioSession* audioSession)
    {
        var session = (byte*)audioSession;

        for (var test = 0; test < 18; ++test)
        {
            var entry = test * AudiogramSize;
            InitPoints(session + entry + HeaderSize, 24, 10, 4, true);
            this.InitHeader(session + entry);
            // The limit is 2676 / 446 = 6, so only tests 0–5 also fill the left-ear and BB groups.
            // The BB group then ends at 13380, which is AccuGramOffset.
            if (entry < BBEarOffsetRight - LeftEarOffset)
            {
                InitPoints(session + LeftEarOffset + entry + HeaderSize, 24, 10, 4, true);
                InitPoints(session + BBEarOffsetRight + entry + HeaderSize, 24, 10, 4, true);
                this.InitHeader(session + LeftEarOffset + entry);
                this.InitHeader(session + BBEarOffsetRight + entry);
            }
        }

        // 206 + 192 × 10 = 2126 bytes, ending at BoneCondOffset 15506.
        InitPoints(session + AccuGramOffset + HeaderSize, 192, 10, 4, true);
        this.InitHeader(session + AccuGramOffset);

        InitPoints(session + BoneCondOffset + HeaderSize, 24, 10, 4, true);
        this.InitHeader(session + BoneCondOffset);

        for (var ear = 0; ear < 2; ++ear)
        {
            var entry = ear * SPLSize;
            // With stride 12 and 5 flags, bytes 0–9 get DataFlag and bytes 10–11 get 1.
            InitPoints(session + SPLOffset + entry + HeaderSize, 24, 12, 5, true);
            InitPoints(session + ThreeDOffset + entry + HeaderSize, 24, 12, 5, true);
            this.InitHeader(session + SPLOffset + entry);
            this.InitHeader(session + ThreeDOffset + entry);
        }

        for (var ear = 0; ear < 2; ++ear)
        {
            var entry = LoopFollowOffset + (ear * LoopFollowSize);
            // Seven flags of two bytes fill the whole 14-byte stride, so no trailing 1 is written.
            InitPoints(session + entry + HeaderSize, 24, 14, 7, false);
            this.InitHeader(session + entry);
        }

        for (var ear = 0; ear < 2; ++ear)
        {
            var entry = NoiseSuppressionOffset + (ear * NoiseSuppressionSize);
            InitPoints(session + entry + HeaderSize, 50, 12, 6, false);
            this.InitHeader(session + entry);
        }

        for (var test = 0; test < 12; ++test)
        {
            var entry = test * OAESize;
            InitPoints(session + OAEOffsetRight + entry + HeaderSize, 24, 8, 4, false);
            InitPoints(session + OAEOffsetLeft + entry + HeaderSize, 24, 8, 4, false);
            this.InitHeader(session + OAEOffsetRight + entry);
            this.InitHeader(session + OAEOffsetLeft + entry);
        }

        for (var test = 0; test < 12; ++test)
        {
            var entry = test * TEOAESize;
            // Each TEOAE record holds a single 8-byte point: 206 + 8 = 214.
            InitPoints(session + TEOAEOffsetRight + entry + HeaderSize, 1, 8, 4, false);
            InitPoints(session + TEOAEOffsetLeft + entry + HeaderSize, 1, 8, 4, false);
            this.InitHeader(session + TEOAEOffsetRight + entry);
            this.InitHeader(session + TEOAEOffsetLeft + entry);
        }
    }

    /// <summary>
    /// Trace with stride 10 and flagCount 4: shorts 0–3 (bytes 0–7) get DataFlag, and short 4
    /// (bytes 8–9) gets 1 when lastIsOne. Callers must keep (flagCount + 1) × 2 bytes within the
    /// stride when lastIsOne is true.
    /// </summary>
    private static void InitPoints(byte* points, int count, int stride, int flagCount, bool lastIsOne)
    {
        for (var point = 0; point < count; ++point)
        {
            var fields = (short*)(points + (point * stride));
            for (var field = 0; field < flagCount; ++field)
            {
                fields[field] = DataFlag;
            }

            if (lastIsOne)
            {
                fields[flagCount] = 1;
            }
        }
    }

    /// <summary>
    /// Offsets are byte positions of shorts inside the 206-byte header. The name covers bytes
    /// 172–203, and cleared offset 204 is the header's last short.
    /// </summary>
    private void InitHeader(byte* header)
    {
        foreach (var offset in SetFieldOffsets)
        {
            *(short*)(header + offset) = 1;
        }

        foreach (var offset in FlagFieldOffsets)
        {
            *(short*)(header + offset) = DataFlag;
        }

        foreach (var offset in ClearedFieldOffsets)
        {
            *(short*)(header + offset) = 0;
        }

        this.InitWordListName((short*)(header + WordListNameOffset));
    }

    private unsafe void InitWordListName(short* name)
    {
        // The name is 16 shorts, 32 bytes, all set to zero.
        for (var t = 0; t < 16; ++t)
        {
            name[t] = 0;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // Dispose() passes true, and DisposeManaged has an empty body, so neither path changes any
        // state.
        if (disposing)
        {
            this.DisposeManaged();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
