/*
 * Reports whether the media player is showing, plays an expert assistant audio file, and plays WAV
 * files one after another.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingViews
{
    public interface IMediaPlayerService
    {
        bool MediaPlayerShowing { get; }

        void DoPlayFromExpertAssistant(string audioFileID, bool showMediaPlayerDialog);

        void PlaySoundsSequentially(IEnumerable<string> wavFilePaths);
    }
}
