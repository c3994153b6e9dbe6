using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ProFit.Application.GlobalViews.Dialogs;
using ProFit.Setup;
using ProFit.Setup.Model;
using Xunit;

namespace ProFit.Tests
{
    /// <summary>
    /// Files the program loads that the first commit lacked, read through the program's own readers. ManufacturersData
    /// reads the current folder, so these run apart from the tests that run in parallel.
    /// </summary>
    [CollectionDefinition(nameof(ShippedFilesTests), DisableParallelization = true)]
    [Collection(nameof(ShippedFilesTests))]
    public class ShippedFilesTests
    {
        // The EULA dialog (105, opened from the menu's OpenEULACommand) and the installer's licence page read their
        // texts through the Properties/Resources designers; without the resources the dialog's view model throws.
        [Fact]
        public void TheLicenceTextsReadThroughTheirResourceDesigners()
        {
            foreach (var resources in new[]
                     {
                         typeof(EndUserLicenseAgreementViewModel).Assembly.GetType("ProFit.Application.GlobalViews.Properties.Resources"),
                         typeof(FileIO).Assembly.GetType("ProFit.Setup.Properties.Resources"),
                     })
            {
                foreach (var key in new[] { "EULA", "EULA_SyleVo" })
                {
                    Assert.NotNull(resources.GetProperty(key, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
                }
            }
        }

        // The installer's start reads the manufacturers from the current folder (the program's) and its feature list
        // from the media, else from its own resource.
        [Fact]
        public void TheInstallerReadsItsManufacturerAndFeatureList()
        {
            var folder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            try
            {
                var manufacturer = new ManufacturersData().Manufacturers.Single();
                Assert.Equal(("Zenrovio", "Zenrovio", "Default", true),
                    (manufacturer.Name, manufacturer.Skin, manufacturer.TargetAudience, manufacturer.HasPatientBaseSupport));

                using var stream = FileIO.GetResource("ProFit.Setup.xml", string.Empty, string.Empty);
                Assert.Empty(XDocument.Load(stream).Root.Elements("Feature"));
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }
        }
    }
}
