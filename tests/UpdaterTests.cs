using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ProFitUpdater.SystemTray.UpdaterService;
using Xunit;

namespace ProFit.Tests.Updater
{
    /// <summary>
    /// The updater's download manager fetching an update's file from a server on this machine.
    /// </summary>
    public class UpdaterTests
    {
        [Fact]
        public void DownloadManagerWritesTheUpdateFileAndReportsCompletion()
        {
            byte[] content = new byte[200000];
            new Random(1).NextBytes(content);
            string folder = Directory.CreateTempSubdirectory().FullName;
            using HttpListener server = Serve(content, out string url);
            var update = new Update { Id = Guid.NewGuid(), Title = "Update", Files = new[] { new UpdateFile { Url = url + "ProFitSetup.exe", Size = content.Length } } };
            var manager = new DownloadManager();
            Guid completed = Guid.Empty;
            DownloadProgressEventArgs progress = null;
            manager.DownloadCompleted += (s, e) => completed = e.UpdateId;
            manager.DownloadProgress += (s, e) => progress = e;

            Assert.True(manager.QueueUpdate(update, folder));
            manager.StartDownload();

            Assert.Equal(update.Id, completed);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(folder, "ProFitSetup.exe")));
            Assert.Equal((ulong)content.Length, progress.SessionBytesTotal);
            Assert.Equal(progress.SessionBytesTotal, progress.SessionBytesDownloaded);
        }

        [Fact]
        public void ShortDownloadIsAValidationError()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            using HttpListener server = Serve(new byte[10], out string url);
            var update = new Update { Id = Guid.NewGuid(), Files = new[] { new UpdateFile { Url = url + "ProFitSetup.exe", Size = 20 } } };
            var manager = new DownloadManager();
            DownloadErrorEventArgs error = null;
            bool completed = false;
            manager.DownloadError += (s, e) => error = e;
            manager.DownloadCompleted += (s, e) => completed = true;

            manager.QueueUpdate(update, folder);
            manager.StartDownload();

            Assert.False(completed);
            Assert.Equal((update.Id, DownloadError.ValidationError), (error.UpdateId, error.DownloadError));
        }

        private static HttpListener Serve(byte[] content, out string url)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = $"http://localhost:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    context.Response.ContentLength64 = content.Length;
                    await context.Response.OutputStream.WriteAsync(content);
                    context.Response.Close();
                }
            });
            return listener;
        }
    }
}
