/*
 * An audio file list entry with display name, file ID and separator flag, comparable for equality.
 */
using System;

namespace ProFit.Application.Main.MediaPlayer
{
    public interface IMediaPlayerAudioFileDisplayItem : IEquatable<IMediaPlayerAudioFileDisplayItem>
    {
        string DisplayName { get; }

        string AudioFileID { get; }

        bool Separator { get; }
    }
}
