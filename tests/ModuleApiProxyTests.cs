using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ModuleApiProxyLib;
using SharedLib.Models;
using Xunit;

namespace ProFit.Tests.ModuleApiProxy
{
    /// <summary>
    /// The module API library starts the proxy stand-in (stubs/ModuleApiProxy) named by the proxy
    /// folder's configuration (the one the Noah 4 host's build ships) and talks to it over HTTPS on
    /// this machine, with a certificate that this fixture makes and trusts for the current user while
    /// the tests run.
    /// </summary>
    public sealed class ProxyFixture : IDisposable
    {
        private readonly X509Certificate2 _certificate;
        private readonly string _folder = Directory.CreateTempSubdirectory("profit-proxy-").FullName;

        public ProxyFixture()
        {
            using var rsa = RSA.Create(2048);
            // A subject of its own: a system certificate with the subject CN=localhost would be taken as its issuer.
            var request = new CertificateRequest("CN=ProFit module API proxy", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            var pfx = Path.Combine(_folder, "proxy.pfx");
            File.WriteAllBytes(pfx, certificate.Export(X509ContentType.Pfx));
            _certificate = X509CertificateLoader.LoadCertificate(certificate.RawData);
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(_certificate);
            }

            Environment.SetEnvironmentVariable("MODULEAPIPROXY_CERTIFICATE", pfx);
            // No ModuleApiLibSettings.json beside the tests: the library looks in ".proxy", where the Noah 4 host's
            // build places the proxy and its configuration, as beside the host. A proxy that does not start leaves no
            // trusted certificate behind for the next run.
            try
            {
                RegisterTestModules();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// The office system connects only a registered module: the modules the tests connect as
        /// (module 8 and the fitting module) are registered as the host's "register" start leaves them.
        /// </summary>
        public static void RegisterTestModules()
        {
            var fitting = ProFit.OfficeSystem.AllEvenDeadManufacturerInfos.Instance.GetByModuleID((int)ProFit.OfficeSystem.ModuleIDEnum.ZenrovioFitting);
            foreach (var (manufacturer, module) in new[] { (1, 8), (fitting.ManufacturerCode, fitting.ModuleID) })
                ModuleApiLib.Instance.RegisterModule(new RegistrationData { ManufacturerId = manufacturer, ManufacturerModuleId = module }).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(_certificate);
            }

            Directory.Delete(_folder, true);
        }
    }

    [Collection("OfficeSystems")]
    public class ModuleApiProxyTests
    {
        private static ModuleApiLib Api => ModuleApiLib.Instance;

        [Fact]
        public async Task ModuleStoresAndReadsActionsThroughTheProxy()
        {
            Assert.Equal(ConnectRes.Success, await Api.Connect(8, false, false));
            try
            {
                Assert.Equal(4, (await Api.GetNoahProperties()).ClientVersion.FileMajorPart);
                Assert.Equal("Patient", (await Api.GetCurrentPatient()).LastName);

                var actionGroup = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
                int id = await Api.CreateAction(new NewAction
                {
                    ActionGroup = actionGroup,
                    DataType = new DataType { Code = 131, Format = 100 },
                    Description = "fitting",
                    PrivateData = new byte[] { 1, 2, 3 }
                });

                var stored = await Api.GetAction(id);
                Assert.Equal(("fitting", (short)131, actionGroup), (stored.Description, stored.DataType.Code, stored.ActionGroup.ToUniversalTime()));
                Assert.Equal(new byte[] { 1, 2, 3 }, stored.PrivateData);

                stored.Description = "fine tuning";
                await Api.UpdateAction(stored);
                Assert.Contains(await Api.GetActions(), a => a.Id == id && a.Description == "fine tuning");

                await Api.RemoveAction(id);
                Assert.DoesNotContain(await Api.GetActions(), a => a.Id == id);
            }
            finally
            {
                Assert.True(await Api.Disconnect());
            }
        }

        [Fact]
        public async Task ProxyErrorsReachTheModuleAsModuleApiExceptions()
        {
            // Connected-only requests are refused before Connect, though the proxy is started.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Api.GetCurrentPatient());

            Assert.Equal(ConnectRes.Success, await Api.Connect(8, false, false));
            try
            {
                var error = await Assert.ThrowsAsync<ModuleApiException>(() => Api.GetAction(4711));
                Assert.Equal(404, error.StatusCode);
                Assert.Equal("Action 4711 does not exist", error.ErrorMessage);
            }
            finally
            {
                Assert.True(await Api.Disconnect());
            }
        }
    }
}
