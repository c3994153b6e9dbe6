/*
 * Display entry for a media player audio file list, comparable for equality with other entries.
 */
using System;

namespace ProFit.Application.FittingViews
{
    public interface IMediaPlayerAudioFileDisplayItem : IEquatable<IMediaPlayerAudioFileDisplayItem>
    {
        string DisplayName { get; }

        string AudioFileID { get; }

        bool Separator { get; }
    }
}
