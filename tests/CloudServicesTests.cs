using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Data.Firebase;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Utils;
using ProFit.Tests.OfficeSystem;
using Xunit;

namespace ProFit.Tests.Cloud
{
    /// <summary>
    /// Starts the remote-care cloud stand-in (stubs/CloudService) with one account and one enrolled patient, and points
    /// the program's cloud endpoints at it (PROFIT_CLOUD_URL) while the tests run.
    /// </summary>
    public sealed class CloudServiceFixture : IDisposable
    {
        public const string Email = "audiologist@clinic.example";
        public readonly string Password = Guid.NewGuid().ToString("N");
        public readonly string EnrolledPatient = Guid.NewGuid().ToString();
        private readonly string _earlierUrl = Environment.GetEnvironmentVariable("PROFIT_CLOUD_URL");
        private readonly Process _cloud;

        public CloudServiceFixture()
        {
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _cloud = Process.Start(Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "stubs/CloudService/bin", output.Parent.Name, output.Name, "CloudService"),
                new[] { "--urls", $"http://127.0.0.1:{port}", $"--account={Email}:{Password}", $"--patient={EnrolledPatient}:{Email}" });
            for (var stopwatch = Stopwatch.StartNew(); ; Task.Delay(100).Wait())
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", port);
                    break;
                }
                catch (SocketException) when (stopwatch.Elapsed < TimeSpan.FromSeconds(30))
                {
                }
            }

            Environment.SetEnvironmentVariable("PROFIT_CLOUD_URL", $"http://127.0.0.1:{port}");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PROFIT_CLOUD_URL", _earlierUrl);
            _cloud.Kill();
            _cloud.Dispose();
        }
    }

    /// <summary>
    /// Job 15, remote care: 023's cloud services as 042's controller makes them (a <see cref="CloudServiceManager"/> over
    /// the provider of 028's factory) sign in on the cloud stand-in, find the selected patient's enrolment and get the
    /// keys of a video-call session with that patient.
    /// </summary>
    [Collection("OfficeSystems")]
    public sealed class CloudServicesTests : IClassFixture<CloudServiceFixture>, IDisposable
    {
        private readonly CloudServiceFixture _cloud;
        private readonly OfficeSystemSingletons _singletons = new OfficeSystemSingletons();
        private readonly Root _root;
        private readonly CloudServiceManager _manager;

        public CloudServicesTests(CloudServiceFixture cloud)
        {
            _cloud = cloud;
            _root = new Root { Patient = cloud.EnrolledPatient };
            _manager = new CloudServiceManager(new CloudServiceProviderFactory(DatabaseEnvironment.EngageProduction).CreateServiceProvider(), new CloudModelManager());
        }

        public void Dispose()
        {
            _manager.Dispose();
            _singletons.Dispose();
        }

        [Fact]
        public async Task SignedInAudiologistFindsTheEnrolledPatientAndGetsSessionKeys()
        {
            Assert.Equal(CloudSignInResult.CloudUserLogInAttemptSuccessful, await _manager.AuthenticationService.SignInAsync(CloudServiceFixture.Email, _cloud.Password));

            // Signing in pulls the selected patient's enrolment.
            var patient = _manager.DataService.EnrolledPatientId;
            Assert.False(string.IsNullOrEmpty(patient));
            Assert.Equal(_manager.AuthenticationService.CurrentUser.UserID, _manager.DataService.EnrolledPatientAudiologistId);
            var keys = await _manager.RemoteSessionService.GetRemoteSessionAccessKeysAsync(patient);
            Assert.True(keys.CallResult.IsSuccessful());
            Assert.False(string.IsNullOrEmpty(keys.Data.SessionId));
            Assert.False(string.IsNullOrEmpty(keys.Data.ConnectionToken));

            // A patient with no enrolment (the data refresh of a session start; a patient change refreshes the same way
            // but first resets the WPF invite model): the cloud answers none, and the program holds no enrolled patient.
            _root.Patient = Guid.NewGuid().ToString();
            await _manager.DataService.RefreshPatientDataAsync();
            Assert.Null(_manager.DataService.EnrolledPatientId);
        }

        [Fact]
        public async Task WrongPasswordIsRefused()
        {
            Assert.Equal(CloudSignInResult.CloudUserNotAuthenticated, await _manager.AuthenticationService.SignInAsync(CloudServiceFixture.Email, "wrong"));
            Assert.Null(_manager.AuthenticationService.CurrentUser);
        }

        /// <summary>A cloud office system with one patient selected, known by its remote-programming identifier.</summary>
        private sealed class Root : OfficeSystemRoot, ICloudOfficeSystemRoot, ICloudOfficeSystemClient
        {
            public string Patient { get; set; }
            public override OfficeSystemName OfficeSystemName => OfficeSystemName.Standalone;
            public override string OfficeSystemDisplayName => "cloud";
            public override bool Initialize(object[] initializationCriteria, Func<Guid?> autoSelectPatientId) => true;
            public bool IsIdentifierInUse(string identifier) => identifier == Patient;
            public SelectPatientResult SelectPatientUsingIdentifier(string identifier) => SelectPatientResult.NotFound;
            public bool IsPatientSelected => true;
            public string LaunchModuleIdentifier => "590092";
            public string CloudOfficeSystemName => "PB";
            public ICloudOfficeSystemClient CloudClient => this;
            public bool HasRemoteProgrammingIdentifier() => true;
            public string GetRemoteProgrammingIdentifier() => Patient;
            public void SetRemoteProgrammingIdentifier(string identifier) => Patient = identifier;
        }
    }
}
