using System;

namespace ProFit.Application.Main.MediaPlayer;

/// <summary>
/// Equality depends only on AudioFileID. DisplayName and Separator are ignored.
/// </summary>
public class MediaPlayerAudioFileDisplayItem : IMediaPlayerAudioFileDisplayItem, IEquatable<IMediaPlayerAudioFileDisplayItem>
{
    public string DisplayName { get; set; }

    private string _audioFileID;
    public string AudioFileID
    {
        get { return _audioFileID; }
        set { _audioFileID = value; }
    }

    /// <summary>
    /// Returns true if the AudioFileId of IAudioFileDisplayItems being compared are identical.
    /// </summary>
    public bool Equals(IMediaPlayerAudioFileDisplayItem item)
    {
        // Throws when item is null. GetHashCode is not overridden, so hash-based collections do
        // not use this equality.
        return item.AudioFileID == _audioFileID;
    }

    /// <summary>
    /// This is a marker we use to display a separator in the UI. It does not
    /// factor into equality calculations.
    /// </summary>
    public bool Separator { get; set; } = false;
}
