using System.Reflection;
using ProFit.Framework.Configuration;
using ProFit.Host.Common.RemoteFitting;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Noah4;
using ProFit.OfficeSystem.Noah4Zendavex;
using ProFit.Tests.ModuleApiProxy;
using Xunit;

namespace ProFit.Tests
{
    /// <summary>
    /// Jobs 5 and 6: the start of both hosts reads its first argument as a remote-fitting link and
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
    /// Job 5: the Noah 4 host's "register", "registerall" and "unregister" starts (through Noah4Root's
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
            }
        }
    }
}
