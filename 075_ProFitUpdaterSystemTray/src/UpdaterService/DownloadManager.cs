using Newtonsoft.Json;
using ProFit.Framework.Components;
using ProFit.Framework.Enums;
using System;
using System.Net;

namespace ProFitUpdater.SystemTray.UpdaterService
{
    /// <summary>
    /// DownloadError.None means no error.
    /// </summary>
    public enum DownloadError
    {
        None,
        ReadOnlyError,
        UnauthorizedAccessError,
        InvalidDirectoryNameError,
        DirectoryNotFound,
        PathTooLongError,
        WebException,
        InvalidOperationException,
        ValidationError,
        FileInUse
    }

    public interface IDownloadManager
    {
        /// <summary>
        /// The meaning of the returned bool is set by implementations.
        /// </summary>
        bool QueueUpdate(Update update, string destination);

        void StartDownload();

        /// <summary>
        /// Returns the IDs of the downloads that were canceled.
        /// </summary>
        Guid[] CancelAll();

        void SendDownloadProgress();

        event EventHandler<DownloadEventArgs> DownloadStarted;
        event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        event EventHandler<DownloadErrorEventArgs> DownloadError;
        event EventHandler<DownloadCanceledEventArgs> DownloadCanceled;
        event EventHandler<AllDownloadsCompleteEventArgs> AllDownloadsComplete;
    }
}
