using System;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading
{
    /// <summary>
    /// Downloads the indicator phrases to the aid when a commit changes them, and reports each download.
    /// </summary>
    public interface IIndicatorPhraseLoadingService : IFittingService, ICommitFeatureChangesListener
    {
        event EventHandler<PhraseDownloadStartedEventArgs> DownloadStarted;

        event EventHandler<PhraseDownloadCompleteEventArgs> DownloadComplete;
    }
}
