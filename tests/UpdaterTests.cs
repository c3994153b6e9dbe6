using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProFit.Framework.Configuration;
using ProFitUpdater.SystemTray.UpdaterService;
using Xunit;

namespace ProFit.Tests.Updater
{
    /// <summary>
    /// The updater's check for updates, its download manager and the events it posts, against servers on this machine.
    /// </summary>
    public class UpdaterTests
    {
        /// <summary>
        /// The updater's check against the update server stand-in (stubs/UpdateServer), the download of the update it
        /// offers and the events posted about it. <see cref="CheckForUpdate"/> makes <c>CheckForUpdateAsync</c>'s request
        /// one level lower, through its client and types: the method itself ends by saving the updater settings with
        /// Windows ACLs (PersistedSettingsHelper.Save) and refreshing the WPF tray icon, neither of which runs here.
        /// </summary>
        [Fact]
        public async Task UpdaterDownloadsTheNewestUpdateAboveItsVersionAndThenFindsNone()
        {
            string updates = Directory.CreateTempSubdirectory().FullName;
            string downloads = Directory.CreateTempSubdirectory().FullName;
            byte[] content = new byte[200000];
            new Random(1).NextBytes(content);
            WriteUpdate(updates, "2026.1.5.0", "Patch.exe", new byte[10]);
            Guid id = WriteUpdate(updates, "2026.2.0.0", "ProFitSetup.exe", content);
            using Process server = StartUpdateServer(updates, out string url);
            byte[] settings = File.Exists(UpdaterConfiguration.SettingsLocation) ? File.ReadAllBytes(UpdaterConfiguration.SettingsLocation) : null;
            var installed = typeof(VersionNumberProvider).GetField("_proFitBuildVersion", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                // The settings as the application's first start leaves them, its UpdaterApiUrl pointing at the stand-in.
                Directory.CreateDirectory(UpdaterConfiguration.ConfigurationBasePath);
                using (var file = File.Create(UpdaterConfiguration.SettingsLocation))
                    new DataContractSerializer(typeof(UpdaterPersistedSettings)).WriteObject(file, new UpdaterPersistedSettings { ClientId2 = "client+1", UpdaterApiUrl = url });
                installed.SetValue(VersionNumberProvider.Instance, "2026.1.0.0");
                UpdaterConfiguration.Reload();

                Update update = await CheckForUpdate();
                Assert.Equal((id, new Version(2026, 2, 0, 0)), (update.Id, update.Version));
                var manager = new DownloadManager();
                Guid completed = Guid.Empty;
                DownloadProgressEventArgs progress = null;
                manager.DownloadCompleted += (s, e) => completed = e.UpdateId;
                manager.DownloadProgress += (s, e) => progress = e;
                await UpdaterService.LogEventForUpdateAsync(update.Id, UpdateEvent.DownloadStarted);
                Assert.True(manager.QueueUpdate(update, downloads));
                manager.StartDownload();
                await UpdaterService.LogEventForUpdateAsync(completed, UpdateEvent.DownloadCompleted);

                Assert.Equal(content, File.ReadAllBytes(Path.Combine(downloads, "ProFitSetup.exe")));
                Assert.Equal(((ulong)content.Length, (ulong)content.Length), (progress.SessionBytesTotal, progress.SessionBytesDownloaded));
                Assert.Equal(new[] { "DownloadStarted", "DownloadCompleted" }, File.ReadAllLines(Path.Combine(updates, "events.log"))
                    .Select(line => JObject.Parse(line.Substring(line.IndexOf(' ') + 1)))
                    .Where(logged => (Guid)logged["UpdateID"] == id && (string)logged["ClientID2"] == "client+1").Select(logged => (string)logged["EventName"]));

                // Once the update is installed, its version is the newest.
                installed.SetValue(VersionNumberProvider.Instance, "2026.2.0.0");
                UpdaterConfiguration.Reload();
                Assert.Null(await CheckForUpdate());
            }
            finally
            {
                installed.SetValue(VersionNumberProvider.Instance, null);
                if (settings == null)
                    Directory.Delete(UpdaterConfiguration.ConfigurationBasePath, true);
                else
                    File.WriteAllBytes(UpdaterConfiguration.SettingsLocation, settings);
                server.Kill();
            }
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

        /// <summary>
        /// The request <c>UpdaterService.CheckForUpdateAsync</c> posts, through the updater's client, at the address and
        /// in the body it writes, and its answer as the method reads it (see the test above for why not the method).
        /// </summary>
        private static async Task<Update> CheckForUpdate()
        {
            string body = $@"{{""ClientID"":""client"",""ClientID2"":""{UpdaterConfiguration.ClientId2}"",""Application"":""ProFit"",""ApplicationProperties"":[
                {{""Name"":""Version"",""TypeName"":""System.String"",""Value"":""{UpdaterConfiguration.ProFitVersion}""}}],""TestMode"":""false""}}";
            using var json = new StringContent(body, Encoding.UTF8, "application/json");
            var response = await UpdaterService.HttpClient.PostAsync(new Uri(UpdaterConfiguration.UpdaterApiUrl + "/Update"), json);
            return JsonConvert.DeserializeObject<UpdateReturnObject>(await response.Content.ReadAsStringAsync()).Update;
        }

        /// <summary>
        /// One update in the stand-in's folder: its manifest and its one file.
        /// </summary>
        private static Guid WriteUpdate(string updates, string version, string fileName, byte[] content)
        {
            var update = new Update { Id = Guid.NewGuid(), Title = "Pro Fit " + version, Version = new Version(version), Files = new[] { new UpdateFile { Url = fileName } } };
            string folder = Directory.CreateDirectory(Path.Combine(updates, version)).FullName;
            File.WriteAllText(Path.Combine(folder, "update.json"), JsonConvert.SerializeObject(update));
            File.WriteAllBytes(Path.Combine(folder, fileName), content);
            return update.Id;
        }

        /// <summary>
        /// Starts the update server stand-in from its build folder on a free port; the URL ends in a slash, as the
        /// application's default setting does.
        /// </summary>
        private static Process StartUpdateServer(string updates, out string url)
        {
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            string program = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "stubs/UpdateServer/bin", output.Parent.Name, output.Name, "UpdateServer");
            int port = FreePort();
            url = $"http://localhost:{port}/";
            var server = Process.Start(program, new[] { "--urls", url, "--updates", updates });
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using var client = new TcpClient("localhost", port);
                    return server;
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static HttpListener Serve(byte[] content, out string url)
        {
            url = $"http://localhost:{FreePort()}/";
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

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
