/*
 * Starts a separate cloud service process on a free loopback port, seeded with one account and one
 * enrolled patient, and points the program's cloud endpoints at it through an environment
 * variable. The fixture is built once and shared by every test in the class. Each test then builds
 * its own cloud manager and signs in against that process. A small office-system root supplies the
 * selected patient identifier, and that identifier decides which enrolment the cloud returns.
 * Where the program's API cannot show that something reached the cloud, the tests read the records
 * log the process writes and match a marker word plus the value sent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Data;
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
        /// <summary>
        /// A new random password is made for each fixture. The tests use only this value to sign
        /// in, and no fixed string such as "wrong" can equal a 32-character hex string.
        /// </summary>
        public readonly string Password = Guid.NewGuid().ToString("N");
        /// <summary>
        /// This random identifier is enrolled under Email through --patient. Root hands it out as
        /// its remote-programming identifier, which is how a signed-in account finds this
        /// enrolment.
        /// </summary>
        public readonly string EnrolledPatient = Guid.NewGuid().ToString();
        /// <summary>
        /// The file name is unique for each fixture, so concurrent runs never read each other's
        /// records. Dispose deletes the file after the process is killed.
        /// </summary>
        public readonly string Records = Path.Combine(Path.GetTempPath(), $"cloud-records-{Guid.NewGuid():N}.log");
        /// <summary>
        /// The value is captured before the constructor overwrites the variable, so Dispose can put
        /// it back. If it was unset, restoring null removes it again.
        /// </summary>
        private readonly string _earlierUrl = Environment.GetEnvironmentVariable("PROFIT_CLOUD_URL");
        private readonly Process _cloud;

        public CloudServiceFixture()
        {
            // The test output's own folder names are reused to locate the service build. For
            // output at root/tests/bin/<config>/<tfm>, four parents up is root, and the executable
            // is looked for at root/stubs/CloudService/bin/<config>/<tfm>/CloudService.
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            // Binding port 0 makes the OS choose a free port. The listener is stopped at once so
            // the service can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _cloud = Process.Start(Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "stubs/CloudService/bin", output.Parent.Name, output.Name, "CloudService"),
                new[] { "--urls", $"http://127.0.0.1:{port}", $"--account={Email}:{Password}", $"--patient={EnrolledPatient}:{Email}", "--records", Records });
            // The delay sits in the iterator part, so it runs only after a failed connect, giving
            // one attempt every 100 ms. The exception filter stops catching after 30 seconds, so a
            // service that never starts makes the SocketException fail the fixture instead of
            // looping forever.
            for (var stopwatch = Stopwatch.StartNew(); ; Task.Delay(100).Wait())
            {
                try
                {
                    // This connection is only a readiness probe and is closed as soon as it opens.
                    using var client = new TcpClient("127.0.0.1", port);
                    break;
                }
                catch (SocketException) when (stopwatch.Elapsed < TimeSpan.FromSeconds(30))
                {
                }
            }

            // The variable is set only after the port accepts connections, so no test sees an
            // endpoint that is not yet listening.
            Environment.SetEnvironmentVariable("PROFIT_CLOUD_URL", $"http://127.0.0.1:{port}");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PROFIT_CLOUD_URL", _earlierUrl);
            // The process is killed before its records file is deleted, so nothing is still
            // writing the file when it goes.
            _cloud.Kill();
            _cloud.Dispose();
            File.Delete(Records);
        }
    }

    /// <summary>
    /// Remote fitting, remote care: 023's cloud services as 042's controller makes them (a <see cref="CloudServiceManager"/> over
    /// the provider of 028's factory) sign in on the cloud stand-in, find the selected patient's enrolment and get the
    /// keys of a video-call session with that patient; a remote-fitting link's token signs in, an invite texts the patient
    /// its code, and the enrolled patient's custom memories and self-check results reach the cloud.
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
            // The root's Patient starts as the enrolled identifier. The manager is never handed
            // _root; the refresh in the first test shows the data service reading whatever Patient
            // currently holds.
            _root = new Root { Patient = cloud.EnrolledPatient };
            _manager = NewManager();
        }

        /// <summary>
        /// Each call gives an independent manager. The token test uses this to act as a separate
        /// program start that shares no sign-in state in memory.
        /// </summary>
        private static CloudServiceManager NewManager() =>
            new CloudServiceManager(new CloudServiceProviderFactory(DatabaseEnvironment.EngageProduction).CreateServiceProvider(), new CloudModelManager());

        public void Dispose()
        {
            // The manager is disposed before the office-system singletons it was built alongside.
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
            // The enrolment belongs to the signed-in account because the fixture registered the
            // patient under Email.
            Assert.Equal(_manager.AuthenticationService.CurrentUser.UserID, _manager.DataService.EnrolledPatientAudiologistId);
            var keys = await _manager.RemoteSessionService.GetRemoteSessionAccessKeysAsync(patient);
            Assert.True(keys.CallResult.IsSuccessful());
            Assert.False(string.IsNullOrEmpty(keys.Data.SessionId));
            Assert.False(string.IsNullOrEmpty(keys.Data.ConnectionToken));

            // A patient with no enrolment (the data refresh of a session start; a patient change refreshes the same way
            // but first resets the WPF invite model): the cloud answers none, and the program holds no enrolled patient, nor the
            // earlier patient's hearing-aid data.
            _root.Patient = Guid.NewGuid().ToString();
            // This refresh reads the new Patient value, a fresh GUID the cloud has never heard of.
            await _manager.DataService.RefreshPatientDataAsync();
            Assert.Null(_manager.DataService.EnrolledPatientId);
            Assert.Null(_manager.DataService.PatientHearingAidData);
        }

        [Fact]
        public async Task WrongPasswordIsRefused()
        {
            Assert.Equal(CloudSignInResult.CloudUserNotAuthenticated, await _manager.AuthenticationService.SignInAsync(CloudServiceFixture.Email, "wrong"));
            // A refused sign-in leaves no current user behind.
            Assert.Null(_manager.AuthenticationService.CurrentUser);
        }

        [Fact]
        public async Task LinkAndSavedTokenStartsSignInWithTokensTheCloudIssued()
        {
            Assert.Equal(CloudSignInResult.CloudUserLogInAttemptSuccessful, await _manager.AuthenticationService.SignInAsync(CloudServiceFixture.Email, _cloud.Password));
            // This token came from a real password sign-in, so the cloud has issued it.
            var issued = _manager.AuthenticationService.CurrentUser.AudiologistAuthenticationToken;

            // A start from a link (078) signs in with the link's access token; one the cloud never issued is refused.
            using (var linkStart = NewManager())
            {
                // A new GUID is never a token the cloud issued.
                Assert.Equal(CloudSignInResult.CloudUserNotAuthenticated, await linkStart.AuthenticationService.SignInWithTokenAsync(CloudServiceFixture.Email, Guid.NewGuid().ToString("N")));
                Assert.Equal(CloudSignInResult.CloudUserLogInAttemptSuccessful, await linkStart.AuthenticationService.SignInWithTokenAsync(CloudServiceFixture.Email, issued));
                // A token sign-in pulls the same enrolment as the password sign-in did.
                Assert.Equal(_manager.DataService.EnrolledPatientId, linkStart.DataService.EnrolledPatientId);
            }

            // A start that stays signed in: the saved refresh token gives an access token that signs in.
            using var savedStart = NewManager();
            // No credentials are passed here. The sign-in succeeds only from the refresh token
            // that an earlier sign-in in this test left behind.
            Assert.Equal(CloudSignInResult.CloudUserLogInAttemptSuccessful, await savedStart.AuthenticationService.SignInWithSavedTokenAsync());
            Assert.Equal(CloudServiceFixture.Email, savedStart.AuthenticationService.CurrentUser.EmailAddress);
        }

        [Fact]
        public async Task InviteChecksTheMobileNumberAndTextsTheCode()
        {
            Assert.Equal(CloudSignInResult.CloudUserLogInAttemptSuccessful, await _manager.AuthenticationService.SignInAsync(CloudServiceFixture.Email, _cloud.Password));
            var invites = _manager.TokenGenerationService;
            // Both an empty number and a number containing letters come back as null rather than
            // as phone info.
            Assert.Null(await invites.GetPhoneInfoAsync(""));
            Assert.Null(await invites.GetPhoneInfoAsync("+1555CALLNOW"));
            Assert.Equal("mobile", (await invites.GetPhoneInfoAsync("+15550100")).Carrier.Type);

            // The country code and the local number are passed separately, and together they make
            // the number checked above.
            var code = await invites.GenerateRemoteProgrammingInviteTokenAsync("+1", "5550100", null);
            Assert.False(string.IsNullOrEmpty(code));
            Assert.True((await invites.SendRemoteProgrammingTokenSmsAsync("en", "+15550100", "maker", code, "https://invite.example/")).IsSuccessful());
            // The log is read after the send completes. The spaces around "sms" keep the match
            // from hitting other words that contain those letters.
            Assert.Contains(File.ReadLines(_cloud.Records), line => line.Contains(" sms ") && line.Contains("+15550100") && line.Contains(code));
        }

        [Fact]
        public async Task EnrolledPatientsCustomMemoriesAreKeptAndSelfCheckIsRecorded()
        {
            Assert.Equal(CloudSignInResult.CloudUserLogInAttemptSuccessful, await _manager.AuthenticationService.SignInAsync(CloudServiceFixture.Email, _cloud.Password));
            var data = _manager.DataService;
            // This is true because the fixture enrolled the patient under the account that just
            // signed in.
            Assert.True(data.IsPatientConnectedToCurrentUser);
            Assert.Empty(data.PatientCustomPresets);
            // PatientHearingAidData itself is present here; only its Left side is empty. After a
            // refresh for an unenrolled patient, the whole object is null instead.
            Assert.Null(data.PatientHearingAidData.Left);

            var update = new CustomPresetUpdateInfo { Identifier = "memory-1", LeftParameters = "left footprint", LeftLogicalParameterInterfaceVersion = "7" };
            Assert.True(await data.UpdateCustomPresetsAsync(new[] { update }));
            // The refresh makes the check below go through the cloud's stored answer.
            await data.RefreshPatientDataAsync();
            // PatientCustomPresets is keyed, and its single entry's value holds the memory as the
            // cloud returned it.
            var memory = Assert.Single(data.PatientCustomPresets).Value;
            Assert.Equal(("memory-1", "left footprint", "7"), (memory.Identifier, memory.LeftParameters, memory.LeftLogicalParameterInterfaceVersion));

            var result = new SelfCheckResultItem { Item = "Microphone", SelfCheckState = "Passed", Side = "Left", SerialNumber = Guid.NewGuid().ToString("N") };
            Assert.True(await data.UpdateSelfCheckResultsAsync(new[] { result }));
            // The program reports only success, so the serial number in the records log is the
            // proof that the result arrived.
            Assert.Contains(File.ReadLines(_cloud.Records), line => line.Contains(" selfcheck ") && line.Contains(result.SerialNumber));
        }

        /// <summary>A cloud office system with one patient selected, known by its remote-programming identifier.</summary>
        private sealed class Root : OfficeSystemRoot, ICloudOfficeSystemRoot, ICloudOfficeSystemClient
        {
            public Root()
            {
                // The root is marked initialized and given a client, so it presents as a ready
                // office system.
                SetInitialized(true);
                SetCurrentClient(new Client());
            }

            public string Patient { get; set; }
            public override OfficeSystemName OfficeSystemName => OfficeSystemName.Standalone;
            public override string OfficeSystemDisplayName => "cloud";
            public override bool Initialize(object[] initializationCriteria, Func<Guid?> autoSelectPatientId) => true;
            /// <summary>
            /// An identifier counts as in use only when it equals the current Patient.
            /// </summary>
            public bool IsIdentifierInUse(string identifier) => identifier == Patient;
            /// <summary>
            /// Selecting a patient by identifier always answers NotFound.
            /// </summary>
            public SelectPatientResult SelectPatientUsingIdentifier(string identifier) => SelectPatientResult.NotFound;
            public bool IsPatientSelected => true;
            public string LaunchModuleIdentifier => "590092";
            public string CloudOfficeSystemName => "PB";
            /// <summary>
            /// The root acts as its own cloud client, so the identifier getter and setter below
            /// both work on Patient.
            /// </summary>
            public ICloudOfficeSystemClient CloudClient => this;
            public bool HasRemoteProgrammingIdentifier() => true;
            public string GetRemoteProgrammingIdentifier() => Patient;
            /// <summary>
            /// Any identifier the program sets replaces Patient, which changes which enrolment the
            /// next refresh finds.
            /// </summary>
            public void SetRemoteProgrammingIdentifier(string identifier) => Patient = identifier;
        }

        private sealed class Client : OfficeSystemClient
        {
            /// <summary>
            /// The client always reports no fitting sessions.
            /// </summary>
            protected override List<IOfficeSystemFittingSession> GetSessions() => new List<IOfficeSystemFittingSession>();
        }
    }
}
