/*
 * Immutable snapshot of streaming state: demo mode, mute, and each side's stream type. The raw
 * StreamTypesV2 values stay private, so callers see only derived booleans, while ToString prints
 * both for diagnostics.
 */
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Application.FittingLogicCore.Managers;

public readonly struct AudioStreamingStatus
{
    private readonly StreamTypesV2 _streamTypeLeft;
    private readonly StreamTypesV2 _streamTypeRight;

    public AudioStreamingStatus(bool inDemoMode, StreamTypesV2 streamTypeLeft, StreamTypesV2 streamTypeRight, bool muted)
    {
        InDemoMode = inDemoMode;
        _streamTypeLeft = streamTypeLeft;
        _streamTypeRight = streamTypeRight;
        Muted = muted;
    }

    public bool InDemoMode { get; }

    /// <summary>
    /// True when either side has any stream type other than None; the Muted flag does not affect
    /// it.
    /// </summary>
    public bool Streaming => IsStreamingLeft || IsStreamingRight;

    public bool IsStreamingLeft => _streamTypeLeft != StreamTypesV2.None;

    public bool IsStreamingRight => _streamTypeRight != StreamTypesV2.None;

    public bool Muted { get; }

    public override string ToString() =>
        $"{nameof(InDemoMode)}: {InDemoMode}, {nameof(Streaming)}: {Streaming}, {nameof(IsStreamingLeft)}: {IsStreamingLeft} ({_streamTypeLeft}), {nameof(IsStreamingRight)}: {IsStreamingRight} ({_streamTypeRight}), {nameof(Muted)} : {Muted}";
}
