using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using ProFit.Framework.Configuration;
using ProFit.Host.Common.RemoteFitting;
using ProFit.Host.Noah4Host;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;
using ProFit.OfficeSystem.Noah4;
using ProFit.OfficeSystem.Noah4Zendavex;
using ProFit.Tests.ModuleApiProxy;
using ProFit.Tests.OfficeSystem;
using SharedLib.Models;
using Xunit;

namespace ProFit.Tests
{
    /// <summary>
    /// Both hosts: the start of both hosts reads its first argument as a remote-fitting link and
    /// keeps or hands on the start by the link's office system (078, called first by each host's
    /// Program.Main).
    /// </summary>
    public class HostStartTests
    {
        [Fact]
        public void LinkGivenToAHostIsReadIntoItsInitiationData()
        {
            var patient = Guid.NewGuid();

            var data = RemoteFittingInitiationDataFactory.GetRemoteFittingInitiationData(
                "profitremotefitting://osName=PB&moduleId=590092&officeSystemId=" + patient + "&email=a%40b.c&authToken=t1/");

            Assert.Equal(("PB", "590092", patient, "a@b.c", "t1"),
                (data.OfficeSystemName, data.ModuleId, data.OfficeSystemPatientId, data.Email, data.AuthenticationToken));
            Assert.Null(data.MobilePatientId);
            Assert.Null(RemoteFittingInitiationDataFactory.GetRemoteFittingInitiationData("launch"));
        }

        [Fact]
        public void LinkNamingNoHostKeepsTheStartInThisHost()
        {
            // Office-system names are matched case-sensitively: "pb" names no host.
            var link = "profitremotefitting://osName=pb";

            Assert.True(RemoteFittingApplicationHelper.EnsureApplicationOfficeSystem(
                RemoteFittingInitiationDataFactory.GetRemoteFittingInitiationData(link), new[] { link }));
        }

        [Fact]
        public void LinkModuleCountsOnlyForAnInstalledManufacturer()
        {
            // The installed manufacturers are the subkeys of HKLM\SOFTWARE\Zenrovio\ProFit\Manufacturers,
            // which this machine lacks: the link's module is refused, so the PatientBase host keeps its
            // default module (and CreateUI reports the module id).
            var data = RemoteFittingInitiationDataFactory.GetRemoteFittingInitiationData("profitremotefitting://osName=PB&moduleId=590092/");

            Assert.Null(RemoteFittingApplicationHelper.VerifyApplicationManufacturer(data));
            Assert.False(data.IsModuleIdValid);
            Assert.Equal(new[] { ModuleIDEnum.ZenrovioFitting, ModuleIDEnum.ZenrovioCloudOther },
                new List<string> { "Zenrovio", "ZenrovioCloud", "Zenrovio", "Unknown" }.GetManufacturerModuleIDs());
        }
    }

    /// <summary>
    /// Noah 4 host: the Noah 4 host's "register", "registerall" and "unregister" starts (through Noah4Root's
    /// module API, 108's Noah4ZendavexApi) on the module API proxy stand-in: the office system then
    /// lists the module under its module id with the executable it launches.
    /// </summary>
    [Collection("OfficeSystems")]
    public class Noah4HostRegistrationTests
    {
        [Fact]
        public void ModuleIsRegisteredWithTheExecutableNoahLaunches()
        {
            var folder = Directory.CreateTempSubdirectory("profit-noah4host-").FullName;
            var host = Path.Combine(folder, "ProFit.Host.Noah4Host.exe");
            File.WriteAllBytes(host, Array.Empty<byte>());
            var info = AllEvenDeadManufacturerInfos.Instance.GetByModuleID((int)ModuleIDEnum.ZenrovioFitting);
            var api = new Noah4ZendavexApi(new CallbackHandler(), host, notification => { });
            // The registration carries the version of ProFit.ver in the installation folder, which
            // AppPathManager finds only through advapi32 (a Windows host): the installed version is given.
            var version = typeof(VersionNumberProvider).GetField("_proFitVersionDisplay", BindingFlags.NonPublic | BindingFlags.Instance);
            version.SetValue(VersionNumberProvider.Instance, "2026.1.0.0");
            try
            {
                // "registerall" asks for the module's button artwork beside the host; there is none.
                Assert.False(api.RegisterWithNoah(info, requireArtwork: true));
                Assert.True(api.RegisterWithNoah(info, requireArtwork: false));

                api.Connect(info.ModuleID);
                try
                {
                    var module = Assert.Single(api.Modules, m => m.ModuleId == info.ModuleID);
                    Assert.Equal((info.Noah4ModuleName, host), (module.Name, module.Path));
                    // The stand-in launched nothing: the host starts as the module its arguments name.
                    Assert.Null(api.GetLaunchInfoModuleID());

                    api.Unregister(info);
                    Assert.DoesNotContain(api.Modules, m => m.ModuleId == info.ModuleID);
                }
                finally
                {
                    api.Disconnect();
                }
            }
            finally
            {
                version.SetValue(VersionNumberProvider.Instance, null);
                api.Dispose();
                Directory.Delete(folder, true);
                ProxyFixture.RegisterTestModules();
            }
        }

        /// <summary>
        /// "registerall" on the host as its build ships it, with the makers' button files beside it
        /// (its app host: ProFit.Host.Noah4Host.exe on Windows): each maker is kept in the stand-in's
        /// store, launching the host and showing its button file.
        /// </summary>
        [Fact]
        public void RegisterAllRegistersTheCatalogueModulesAndUnregisterAllRemovesThem()
        {
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            var folder = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "build/ProFit.Host.Noah4Host/bin", output.Parent.Name, output.Name);
            var host = Path.Combine(folder, "ProFit.Host.Noah4Host" + (OperatingSystem.IsWindows() ? ".exe" : ""));
            var api = new Noah4ZendavexApi(new CallbackHandler(), host, notification => { });
            var version = typeof(VersionNumberProvider).GetField("_proFitVersionDisplay", BindingFlags.NonPublic | BindingFlags.Instance);
            version.SetValue(VersionNumberProvider.Instance, "2026.1.0.0");
            // Noah4Root can't stand on this host (its library reads the application paths through
            // advapi32): the host's start reaches the module API through a root holding this one.
            var rootField = typeof(Noah4Root).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            var earlierRoot = rootField.GetValue(null);
            var root = RuntimeHelpers.GetUninitializedObject(typeof(Noah4Root));
            typeof(Noah4Root).GetField("_noah4", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(root, api);
            rootField.SetValue(null, root);
            var registerModule = typeof(Noah4OfficeSystemObserver).Assembly.GetType("ProFit.Host.Noah4Host.Program")
                .GetMethod("RegisterModule", BindingFlags.NonPublic | BindingFlags.Static);
            var catalogue = ManufacturerInfos.Instance.Select(info => info.ModuleID).ToList();
            try
            {
                Assert.True((bool)registerModule.Invoke(null, new object[] { "registerall", ModuleIDEnum.ZenrovioFitting }));
                var store = JsonSerializer.Deserialize<List<RegistrationData>>(File.ReadAllText(Path.Combine(
                    Path.GetDirectoryName(Environment.GetEnvironmentVariable("MODULEAPIPROXY_CERTIFICATE")), "Modules.json")));
                Assert.All(ManufacturerInfos.Instance, info => Assert.Contains(store, r => r.ManufacturerModuleId == info.ModuleID
                    && r.ExePath == host && r.ButtonDLLPath == Path.Combine(folder, info.GetManufacturerNoah4ResourcePath())));

                api.Connect((int)ModuleIDEnum.ZenrovioFitting);
                try
                {
                    Assert.True((bool)registerModule.Invoke(null, new object[] { "unregisterall", ModuleIDEnum.ZenrovioFitting }));
                    Assert.Empty(api.Modules.Select(m => m.ModuleId).Intersect(catalogue));
                }
                finally
                {
                    api.Disconnect();
                }
            }
            finally
            {
                rootField.SetValue(null, earlierRoot);
                version.SetValue(VersionNumberProvider.Instance, null);
                api.Dispose();
                ProxyFixture.RegisterTestModules();
            }
        }
    }
}

namespace ProFit.Tests
{
    /// <summary>
    /// Both hosts and remote fitting: a remote-fitting link's patient as the office systems report it (131's and
    /// 092's names of a selected patient) is taken by 078's helper without asking for a patient.
    /// </summary>
    [Collection("OfficeSystems")]
    public class RemoteFittingLinkPatientTests
    {
        [Fact]
        public async Task LinksPatientSelectedByTheOfficeSystemIsTaken()
        {
            var patient = Guid.NewGuid();
            var data = RemoteFittingInitiationDataFactory.GetRemoteFittingInitiationData("profitremotefitting://osName=PB&moduleId=590092&officeSystemId=" + patient + "/");
            var selectPatient = typeof(RemoteFittingInitiationHelper).GetMethod("SelectPatientInOfficeSystem", BindingFlags.NonPublic | BindingFlags.Static);
            using var singletons = new OfficeSystemSingletons();
            // 092 answers a patient it selected by the identifier with Activated (131 with
            // IdentifierAndPatientWasSelected, the same result); any other answer asks for a patient.
            var root = new LinkRoot(SelectPatientResult.Activated);

            Assert.True(await (Task<bool>)selectPatient.Invoke(null, new object[] { data }));
            Assert.Equal(patient.ToString(), root.AskedIdentifier);
        }

        /// <summary>A cloud office system answering the link's patient as the office system names it.</summary>
        private sealed class LinkRoot : OfficeSystemRoot, ICloudOfficeSystemRoot
        {
            private readonly SelectPatientResult _result;

            public LinkRoot(SelectPatientResult result) => _result = result;

            public string AskedIdentifier { get; private set; }
            public override OfficeSystemName OfficeSystemName => OfficeSystemName.Standalone;
            public override string OfficeSystemDisplayName => "link";
            public override bool Initialize(object[] initializationCriteria, Func<Guid?> autoSelectPatientId) => true;
            public bool IsIdentifierInUse(string identifier) => true;
            public bool IsPatientSelected => true;
            public string LaunchModuleIdentifier => "590092";
            public string CloudOfficeSystemName => "PB";
            public ICloudOfficeSystemClient CloudClient => null;

            public SelectPatientResult SelectPatientUsingIdentifier(string identifier)
            {
                AskedIdentifier = identifier;
                return _result;
            }
        }
    }
}
