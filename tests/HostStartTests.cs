using ProFit.Host.Common.RemoteFitting;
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
    }
}
