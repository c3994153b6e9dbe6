/*
 * Downloads queued updates one at a time over a shared HttpClient, writes each file to disk and
 * raises events for start, progress, completion, error, cancellation and the end of a session.
 * QueueUpdate adds work and grows the byte total under a lock, StartDownload empties the queue on
 * the calling thread, and CancelAll clears the queue and cancels one token that the running
 * download checks after each chunk. Exceptions are turned into DownloadError values for
 * subscribers.
 */
using Newtonsoft.Json;
using ProFit.Framework.Components;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Principal;
using DownloadErrorKind = ProFitUpdater.SystemTray.UpdaterService.DownloadError;

namespace ProFitUpdater.SystemTray.UpdaterService
{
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
        bool QueueUpdate(Update update, string destination);

        void StartDownload();

        Guid[] CancelAll();

        void SendDownloadProgress();

        event EventHandler<DownloadEventArgs> DownloadStarted;
        event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        event EventHandler<DownloadErrorEventArgs> DownloadError;
        event EventHandler<DownloadCanceledEventArgs> DownloadCanceled;
        event EventHandler<AllDownloadsCompleteEventArgs> AllDownloadsComplete;
    }

    /// <summary>
    /// Downloads the files of the queued updates, one after the other, into their destination
    /// folders and reports the progress through its events.
    /// </summary>
    public class DownloadManager : IDownloadManager
    {
        /// <summary>
        /// Static, so all instances share one client; each request gets this instance's
        /// cancellation token.
        /// </summary>
        private static readonly HttpClient DownloadClient = new HttpClient();

        private readonly object _lock = new object();
        private readonly Queue<(Update Update, string Destination)> _queue = new Queue<(Update, string)>();
        /// <summary>
        /// Created once and never replaced: after CancelAll the token stays canceled, so any later
        /// StartDownload on this instance leaves its loop before downloading.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        /// <summary>
        /// Never reset, so Elapsed adds up over every StartDownload call on this instance; progress
        /// and the final bit rate both read it.
        /// </summary>
        private readonly Stopwatch _sessionTime = new Stopwatch();
        private Update _currentUpdate;
        private ulong _sessionBytesDownloaded;
        private ulong _sessionBytesTotal;

        public event EventHandler<DownloadEventArgs> DownloadStarted;
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<DownloadErrorEventArgs> DownloadError;
        public event EventHandler<DownloadCanceledEventArgs> DownloadCanceled;
        public event EventHandler<AllDownloadsCompleteEventArgs> AllDownloadsComplete;

        /// <summary>
        /// Creates the folder and lets everyone on the machine read and run what is in it, so that the
        /// downloads can be installed whichever user runs the updater but not replaced by another user.
        /// </summary>
        public static void CreateFolderWithPermissionsForEveryone(string path)
        {
            DirectoryInfo directory = Directory.CreateDirectory(path);
            DirectorySecurity security = directory.GetAccessControl();
            // WorldSid is the Everyone group, and the inherit flags extend the rule to files and
            // subfolders created inside later. The rule is added to the existing ACL, so current
            // entries stay.
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                FileSystemRights.ReadAndExecute, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, AccessControlType.Allow));
            directory.SetAccessControl(security);
        }

        /// <summary>
        /// Returns false when the update has no files or is already queued.
        /// </summary>
        public bool QueueUpdate(Update update, string destination)
        {
            lock (_lock)
            {
                // Duplicates are matched by Id only among waiting updates; the one being
                // downloaded has already been dequeued. A non-null but empty Files array is
                // accepted and adds 0 bytes.
                if (update?.Files == null || _queue.Any(item => item.Update.Id == update.Id))
                {
                    return false;
                }

                _queue.Enqueue((update, destination));
                // Grows the session total used for progress, e.g. files of 4000 and 6000 bytes add
                // 10000.
                _sessionBytesTotal += (ulong)update.Files.Sum(file => file.Size);
                return true;
            }
        }

        /// <summary>
        /// Downloads every queued update and returns when the queue is empty or the downloads are
        /// canceled.
        /// </summary>
        public void StartDownload()
        {
            _sessionTime.Start();
            while (!_cancellation.IsCancellationRequested)
            {
                (Update Update, string Destination) item;
                // Only the dequeue runs under the lock, so QueueUpdate and CancelAll are not
                // blocked while a download runs.
                lock (_lock)
                {
                    if (_queue.Count == 0)
                    {
                        break;
                    }

                    item = _queue.Dequeue();
                    // Kept so CancelAll can report it and progress can show its title.
                    _currentUpdate = item.Update;
                }

                Download(item.Update, item.Destination);
            }

            _sessionTime.Stop();
            double seconds = _sessionTime.Elapsed.TotalSeconds;
            // Bits per second over the accumulated time: 10,000,000 bytes in 8 seconds gives
            // 10,000,000 * 8 / 8 = 10,000,000. Clamped to uint.MaxValue, and 0 when no time has
            // elapsed.
            uint bitRate = seconds > 0 ? (uint)Math.Min(uint.MaxValue, _sessionBytesDownloaded * 8 / seconds) : 0;
            AllDownloadsComplete?.Invoke(this, new AllDownloadsCompleteEventArgs(bitRate));
        }

        private void Download(Update update, string destination)
        {
            // Raised before any request, so an update that then fails still gets a
            // DownloadStarted.
            DownloadStarted?.Invoke(this, new DownloadEventArgs(update.Id));
            try
            {
                foreach (UpdateFile file in update.Files)
                {
                    // The local name is the last URL segment, e.g. a URL ending in
                    // /files/setup.msi is saved as setup.msi.
                    string path = Path.Combine(destination, Path.GetFileName(file.Url));
                    // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                    // rather than buffered.
                    using (HttpResponseMessage response = DownloadClient.Send(
                        new HttpRequestMessage(HttpMethod.Get, file.Url), HttpCompletionOption.ResponseHeadersRead, _cancellation.Token))
                    {
                        response.EnsureSuccessStatusCode();
                        // FileMode.Create truncates a file left by an earlier attempt, and if the
                        // file cannot be opened the resulting IOException is reported as
                        // FileInUse.
                        using (Stream source = response.Content.ReadAsStream(_cancellation.Token))
                        using (FileStream target = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            byte[] buffer = new byte[81920];
                            int read;
                            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Checked after the read and before the write, so a chunk read
                                // after cancellation is not saved.
                                _cancellation.Token.ThrowIfCancellationRequested();
                                target.Write(buffer, 0, read);
                                _sessionBytesDownloaded += (ulong)read;
                                SendDownloadProgress();
                            }
                        }
                    }

                    // The file counts as downloaded when it holds at least the announced bytes.
                    if (new FileInfo(path).Length < file.Size)
                    {
                        DownloadError?.Invoke(this, new DownloadErrorEventArgs(update.Id, DownloadErrorKind.ValidationError, path));
                        // Stops at the first short file: the remaining files are not fetched and
                        // DownloadCompleted is not raised.
                        return;
                    }
                }

                DownloadCompleted?.Invoke(this, new DownloadCompletedEventArgs(update.Id));
            }
            catch (OperationCanceledException) when (_cancellation.IsCancellationRequested)
            {
                // CancelAll has reported the cancellation.
            }
            catch (Exception ex)
            {
                // Reached by any other failure, including a timeout that did not come from
                // CancelAll; StartDownload then moves on to the next update.
                BasicLogManager.GetLogger(typeof(DownloadManager)).Error("DownloadManager.Download", ex);
                DownloadError?.Invoke(this, new DownloadErrorEventArgs(update.Id, ToDownloadError(ex), ex));
            }
        }

        private static DownloadErrorKind ToDownloadError(Exception exception)
        {
            // Order matters: DirectoryNotFoundException and PathTooLongException derive from
            // IOException, so they must come before that case. An unmatched exception such as
            // TaskCanceledException becomes InvalidOperationException.
            switch (exception)
            {
                case UnauthorizedAccessException:
                    return DownloadErrorKind.UnauthorizedAccessError;
                case DirectoryNotFoundException:
                    return DownloadErrorKind.DirectoryNotFound;
                case PathTooLongException:
                    return DownloadErrorKind.PathTooLongError;
                case IOException:
                    return DownloadErrorKind.FileInUse;
                case HttpRequestException:
                case WebException:
                    return DownloadErrorKind.WebException;
                case ArgumentException:
                    return DownloadErrorKind.InvalidDirectoryNameError;
                default:
                    return DownloadErrorKind.InvalidOperationException;
            }
        }

        public Guid[] CancelAll()
        {
            Guid[] canceled;
            lock (_lock)
            {
                canceled = _queue.Select(item => item.Update.Id).ToArray();
                if (_currentUpdate != null)
                {
                    // The running update comes first, in both the returned array and the order of
                    // DownloadCanceled events.
                    canceled = canceled.Prepend(_currentUpdate.Id).ToArray();
                }

                _queue.Clear();
                _currentUpdate = null;
            }

            // Called outside the lock. The running Download then throws
            // OperationCanceledException, and its filtered catch swallows it, so each update gets
            // a DownloadCanceled from here and no DownloadError.
            _cancellation.Cancel();
            foreach (Guid updateId in canceled)
            {
                DownloadCanceled?.Invoke(this, new DownloadCanceledEventArgs(updateId));
            }

            return canceled;
        }

        public void SendDownloadProgress()
        {
            // Can be called at any time to report the current state again; network availability is
            // checked on each call, and the title is null when no update is current.
            DownloadProgress?.Invoke(this, new DownloadProgressEventArgs(_sessionBytesDownloaded, _sessionBytesTotal,
                _sessionTime.Elapsed, NetworkInterface.GetIsNetworkAvailable(), _currentUpdate?.Title));
        }
    }
}
