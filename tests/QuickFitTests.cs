using System;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using Xunit;

namespace ProFit.Tests
{
    /// <summary>
    /// Quick fit's bands as the product's channel data gives them (041 SQLiteChannelConfigurationDataProvider through
    /// the data access bundle), read under the names 096's quick fit reads them. The exports go under a temporary
    /// common data path.
    /// </summary>
    public sealed class QuickFitTests : IDisposable
    {
        private const int ConfigurationId = 21001;
        private readonly string _commonDataPath = Path.Combine(Path.GetTempPath(), "quick-fit-" + Guid.NewGuid().ToString("N"));

        public QuickFitTests()
        {
            Directory.CreateDirectory(Path.Combine(_commonDataPath, "ZenrovioProductData"));
            Execute("MasterMelverexExport.db",
                "CREATE TABLE PROGRAM (ID INTEGER, NAME TEXT, RELEASE_ORDER INTEGER)",
                "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER, RELEASE_PROGRAM_ID INTEGER)",
                "INSERT INTO PROGRAM VALUES (1, 'Orion', 10)",
                FormattableString.Invariant($"INSERT INTO HEARING_AID_CONFIGURATION VALUES (1, {ConfigurationId}, 1)"));
            // Four Meco channels (group type 1) and the three quick-fit bands (group type 4) over them: band 0 the
            // lowest channel, band 1 the next, band 2 the upper two.
            Execute("OrionMelverexExport.db",
                "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER)",
                "CREATE TABLE PRODUCT_CHANNEL_GROUP (PRODUCT_CHANNEL_GROUP_ID INTEGER, HEARING_AID_CONFIGURATION_ID INTEGER, PRODUCT_CHANNEL_GROUP_TYPE_ID INTEGER)",
                "CREATE TABLE PRODUCT_CHANNEL (PRODUCT_CHANNEL_GROUP_ID INTEGER, CHANNEL INTEGER, CHILD_CHANNEL_GROUP_TYPE_ID INTEGER, STARTING_CHILD_CHANNEL INTEGER, ENDING_CHILD_CHANNEL INTEGER, LOW_FREQUENCY INTEGER, HIGH_FREQUENCY INTEGER, ACTUAL_CENTER_FREQUENCY INTEGER, DISPLAY_CENTER_FREQUENCY INTEGER)",
                FormattableString.Invariant($"INSERT INTO HEARING_AID_CONFIGURATION VALUES (4, {ConfigurationId})"),
                "INSERT INTO PRODUCT_CHANNEL_GROUP VALUES (10, 4, 1), (11, 4, 4)",
                "INSERT INTO PRODUCT_CHANNEL VALUES (10, 0, 0, 0, 0, 100, 500, 250, 250), (10, 1, 0, 1, 1, 500, 1500, 1000, 1000), (10, 2, 0, 2, 2, 1500, 3000, 2000, 2000), (10, 3, 0, 3, 3, 3000, 8000, 4000, 4000)",
                "INSERT INTO PRODUCT_CHANNEL VALUES (11, 0, 1, 0, 0, 100, 500, 250, 250), (11, 1, 1, 1, 1, 500, 1500, 1000, 1000), (11, 2, 1, 2, 3, 1500, 8000, 3000, 3000)");
        }

        public void Dispose()
        {
            Directory.Delete(_commonDataPath, true);
        }

        private void Execute(string fileName, params string[] statements)
        {
            using (var connection = new SQLite.SQLiteConnection(Path.Combine(_commonDataPath, "ZenrovioProductData", fileName)))
            {
                foreach (var statement in statements)
                {
                    connection.Execute(statement);
                }
            }
        }

        /// <summary>
        /// Hovering quick fit's occlusion control reads the product's quick-fit channels under OCSoft (096
        /// QuickFitViewModel.GetIndicesFromAdjustment); the producer keys the bands by their numbers 0-2, and the
        /// occlusion adjustment reads the same control's channels under UltraLow (MecoQuickFitAdjustmentSettings), so
        /// the hover must find that band, the one the adjustment changes.
        /// </summary>
        [Fact]
        public void TheOcclusionControlsHoverFindsTheBandItsAdjustmentChanges()
        {
            var commonDataPath = new CommonDataPath(_commonDataPath);
            var bundle = new DefaultSQLiteReflectionDiscovery(commonDataPath).CreateDataAccessBundle(new RepositoryBindingContext(commonDataPath));

            var quickFitChannels = bundle.GetRepository<IChannelConfigurationDataProvider>().GetChannelConfiguration(ConfigurationId).QuickFitChannels;

            Assert.Equal(new[] { 0 }, quickFitChannels[QuickFitChannelType.OCSoft].Select(c => c.Index));
            Assert.Equal(quickFitChannels[QuickFitChannelType.UltraLow], quickFitChannels[QuickFitChannelType.OCSoft]);
            Assert.Equal(new[] { 2, 3 }, quickFitChannels[QuickFitChannelType.High].Select(c => c.Index));
        }
    }
}
