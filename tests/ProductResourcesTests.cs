/*
 * Builds a throwaway common data folder for each test, holding an English product-string table and
 * a small SQLite master export, and asks ProductResources for a configuration's product and series
 * names. ProductResources reaches that data through the data-access bundle discovered over the
 * folder. The constructor must finish writing and close the database before a test opens it, and
 * Dispose removes the whole folder afterwards. The tests pin down that the catalog named in the
 * key does not matter: names come from the catalog whose storage id is 1, and a configuration
 * missing there gives two empty strings.
 */
using System;
using System.IO;
using PRINOZO.App.Resources.Main;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.DataAccess.Discovery;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Xunit;

namespace ProFit.Tests.ProductResources
{
    /// <summary>
    /// The product names that the technical tools and the hearing-aid log show: the catalog 1
    /// (Zenrovio USA) keys of the master export, translated by that audience's product strings.
    /// </summary>
    public sealed class ProductResourcesTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance, and xUnit builds a new instance for each test, so no two
        /// tests share a folder and the recursive delete in Dispose only reaches this test's data.
        /// </summary>
        private readonly string _commonDataPath = Path.Combine(Path.GetTempPath(), "product-resources-" + Guid.NewGuid().ToString("N"));

        public ProductResourcesTests()
        {
            Directory.CreateDirectory(Path.Combine(_commonDataPath, "ZenrovioProductData"));
            Directory.CreateDirectory(Path.Combine(_commonDataPath, "MelverexTranslations"));
            // Each line is key=value, and the keys are the CAT_RESOURCE_KEY values written below,
            // so Line_Orion resolves to "Orion 9" and Series_Orion to "Orion Series".
            File.WriteAllLines(Path.Combine(_commonDataPath, "MelverexTranslations", "Melverex.Zenrovio USA.en.txt"),
                new[] { "Line_Orion=Orion 9", "Series_Orion=Orion Series" });
            // The using block closes the connection before any test opens the database through the
            // bundle.
            using (var connection = new SQLite.SQLiteConnection(Path.Combine(_commonDataPath, "ZenrovioProductData", "MasterMelverexExport.db")))
            {
                // CATALOG and HEARING_AID_CONFIGURATION map row ids to storage ids: catalog row 1
                // is catalog 1 and row 2 is catalog 7, while configuration row 1 is 4711 and row 2
                // is 4712. The marketing rows refer to row ids, not storage ids.
                foreach (var statement in new[]
                {
                    "CREATE TABLE CATALOG (ID INTEGER, AID_STORAGE_CATALOG_ID INTEGER)",
                    "CREATE TABLE HEARING_AID_CONFIGURATION (ID INTEGER, AID_STORAGE_HEARING_AID_CONFIGURATION_ID INTEGER)",
                    "CREATE TABLE MASTER_MARKETING_SERIES (ID INTEGER, CAT_RESOURCE_KEY TEXT)",
                    "CREATE TABLE MASTER_MARKETING_LINE (ID INTEGER, CAT_RESOURCE_KEY TEXT, NAME TEXT, MASTER_MARKETING_SERIES_ID INTEGER, AID_STORAGE_MASTER_MARKETING_LINE_ID INTEGER)",
                    "CREATE TABLE MARKETED_HEARING_AID_CONFIGURATION (CATALOG_ID INTEGER, HEARING_AID_CONFIGURATION_ID INTEGER, MASTER_MARKETING_LINE_ID INTEGER)",
                    "INSERT INTO CATALOG VALUES (1, 1), (2, 7)",
                    "INSERT INTO HEARING_AID_CONFIGURATION VALUES (1, 4711), (2, 4712)",
                    "INSERT INTO MASTER_MARKETING_SERIES VALUES (1, 'Series_Orion')",
                    "INSERT INTO MASTER_MARKETING_LINE VALUES (1, 'Line_Orion', 'Orion', 1, 30)",
                    // 4711 is marketed in catalog 1 and catalog 7, 4712 only in catalog 7.
                    "INSERT INTO MARKETED_HEARING_AID_CONFIGURATION VALUES (1, 1, 1), (2, 1, 1), (2, 2, 1)",
                })
                {
                    connection.Execute(statement);
                }
            }
        }

        public void Dispose()
        {
            // Recursive, because the folder holds subfolders, the string table and the database;
            // it runs after every test.
            Directory.Delete(_commonDataPath, true);
        }

        [Fact]
        public void NamesAreTheTranslatedCatalogOneKeysWhateverCatalogTheKeyNames()
        {
            var commonDataPath = new CommonDataPath(_commonDataPath);
            // Discovery runs over the temporary folder, so the ProductResources below sees only
            // what the constructor wrote.
            var bundle = new DefaultSQLiteReflectionDiscovery(commonDataPath).CreateDataAccessBundle(new RepositoryBindingContext(commonDataPath));
            var resources = new PRINOZO.App.Resources.Main.ProductResources(bundle);

            var names = resources.GetMarketedProductAndSeriesNamesAsZenrovioUsa(
                new MarketedHearingAidConfigurationKey(7, 30, 4711, CrosDeviceType.None), commonDataPath);
            // 4712 has no catalog 1 row, so there is nothing to name it by.
            var notMarketedInUsa = resources.GetMarketedProductAndSeriesNamesAsZenrovioUsa(
                new MarketedHearingAidConfigurationKey(7, 30, 4712, CrosDeviceType.None), commonDataPath);

            Assert.Equal(("Orion 9", "Orion Series"), names);
            Assert.Equal((string.Empty, string.Empty), notMarketedInUsa);
        }

        /// <summary>A configuration marketed twice in catalog 1 under one line (in two styles) has that line's names.</summary>
        [Fact]
        public void AConfigurationMarketedTwiceUnderOneLineHasThatLinesNames()
        {
            using (var connection = new SQLite.SQLiteConnection(Path.Combine(_commonDataPath, "ZenrovioProductData", "MasterMelverexExport.db")))
            {
                connection.Execute("INSERT INTO MARKETED_HEARING_AID_CONFIGURATION VALUES (1, 1, 1)");
            }
            var commonDataPath = new CommonDataPath(_commonDataPath);
            var bundle = new DefaultSQLiteReflectionDiscovery(commonDataPath).CreateDataAccessBundle(new RepositoryBindingContext(commonDataPath));

            Assert.Equal(("Orion 9", "Orion Series"), new PRINOZO.App.Resources.Main.ProductResources(bundle).GetMarketedProductAndSeriesNamesAsZenrovioUsa(
                new MarketedHearingAidConfigurationKey(1, 30, 4711, CrosDeviceType.None), commonDataPath));
        }
    }
}
