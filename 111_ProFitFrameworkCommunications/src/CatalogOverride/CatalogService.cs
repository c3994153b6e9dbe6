using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;




namespace ProFit.Framework.Communications.CatalogOverride
{
    /// <summary>
    /// This service provides data on the Catalog Override file and supports methods for reading/comparison.
    /// </summary>
    public class CatalogService : ICatalogService
    {
        #region Fields

        /// <summary>
        /// The default instance.
        /// </summary>
        private static CatalogService _Default;

        /// <summary>
        /// Container document for the contents in the Catalog Override file.
        /// </summary>
        private XDocument _CatalogOverrideFile;

        /// <summary>
        /// Container document for the contents in the Serial Number Override file.
        /// </summary>
        private XDocument _SerialNumberOverrideFile;

        /// <summary>
        /// The list created by <see cref="CreateCatalogList"/>.
        /// </summary>
        private List<ICatalogDef> _CatalogList;
        
        #endregion

        #region Properties
        
        /// <summary>
        /// Gets the default instance.
        /// </summary>
        public static CatalogService Default
        {
            // Lazy and not thread-safe: two threads reading at once may each create an instance.
            get { return _Default ?? (_Default = new CatalogService()); }
        }

        /// <summary>
        /// The path to the Catalog Override file.
        /// </summary>
        public string CatalogOverrideFilePath
        {
            get { return Path.Combine(AppPathManager.CommonApplicationDataDirectory, @"CatalogOverride.xml"); }
        }

        /// <summary>
        /// The path to the Serial Number Override file.
        /// </summary>
        public string SerialNumberOverrideFilePath
        {
            get { return Path.Combine(AppPathManager.CommonApplicationDataDirectory, @"SerialNumberOverride.xml"); }
        }

        /// <summary>
        /// Gets if there is a Catalog Override file that exists.
        /// </summary>
        public bool CatalogOverrideFileExists
        {
            get { return File.Exists(CatalogOverrideFilePath); }
        }

        /// <summary>
        /// Gets if there is a Serial Number Override file that exists.
        /// </summary>
        public bool SerialNumberOverrideFileExists
        {
            get { return File.Exists(SerialNumberOverrideFilePath); }
        }

        /// <summary>
        /// The container document for the contents in the Catalog Override file.
        /// </summary>
        public XDocument CatalogOverrideFile
        {
            get
            {
                // Loaded once and cached; later edits to the file on disk are not seen, and a
                // malformed file makes XDocument.Load throw.
                if (_CatalogOverrideFile == null && CatalogOverrideFileExists)
                {
                    _CatalogOverrideFile = XDocument.Load(CatalogOverrideFilePath);
                }
                return _CatalogOverrideFile;
            }
        }

        /// <summary>
        /// The container document for the contents in the Serial Number Override file.
        /// </summary>
        public XDocument SerialNumberOverrideFile
        {
            get
            {
                if (_SerialNumberOverrideFile == null && SerialNumberOverrideFileExists)
                {
                    _SerialNumberOverrideFile = XDocument.Load(SerialNumberOverrideFilePath);
                }
                return _SerialNumberOverrideFile;
            }
        }

        /// <summary>
        /// Gets the List of <see cref="CatalogDef"/> items based on the Inspire User Preferences
        /// CatalogId value and the Catalogs included in the Catalog Override file since these
        /// Catalogs have been granted the ability to read instruments of other brands and/or distributions.
        /// </summary>
        public List<ICatalogDef> CatalogList { get { return _CatalogList; } }

        /// <summary>
        /// Creates a List of <see cref="CatalogDef"/> items based on the Inspire User Preferences
        /// CatalogId value and the Catalogs included in the Catalog Override file since these
        /// Catalogs have been granted the ability to read instruments of other brands and/or distributions.
        /// </summary>
        public void CreateCatalogList(int inspireCatalogID)
        {
            // The preferences catalog is always first, so a compatibility check tries it before
            // any override catalog.
            List<ICatalogDef> catalogDefs = new List<ICatalogDef>
                                                {
                                                    new CatalogDef { CatalogID = inspireCatalogID, IsCatalogIdFromPreferences = true}
                                                };

            if (CatalogOverrideFileExists)
            {
                foreach (XElement item in CatalogOverrideFile.Descendants("Catalog"))
                {
                    var attribute = item.Attribute("CatalogID");
                    // Catalog entries with a missing, empty or non-integer CatalogID are skipped
                    // silently.
                    if (attribute is not null && !string.IsNullOrEmpty(attribute.Value))
                    {
                        int catalogID;
                        if (int.TryParse(attribute.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out catalogID))
                        {
                            // Duplicate IDs are dropped and the first one wins, so an override
                            // entry that repeats the preferences ID stays flagged as coming from
                            // preferences.
                            if (!catalogDefs.Any(cl => cl.CatalogID == catalogID))
                            {
                                catalogDefs.Add(new CatalogDef{ CatalogID = catalogID, IsCatalogIdFromPreferences = false});
                            }
                        }
                    }
                }
            }

            _CatalogList = catalogDefs;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a serial number to the Serial Number Override file as directed by the user.
        /// </summary>
        /// <param name="serialNumber">The serial number being provided by the user to be used as 
        /// an override on the Serial Number Override file.</param>
        public void AddSerialNumberOverride(string serialNumber)
        {
            // An existing file is appended to and saved; otherwise a new file with a single
            // SerialNumberList root is written.
            if (SerialNumberOverrideFileExists)
            {
                AddSerialNumberToExistingFile(serialNumber);
                return;
            }

            AddSerialNumberToNewFile(serialNumber);
        }

        /// <summary>
        /// Assumes the file has a SerialNumberList element; if it has none, FirstOrDefault returns
        /// null and Add throws.
        /// </summary>
        private void AddSerialNumberToExistingFile(string serialNumber)
        {
            //Add serial number element to the Serial Number Override file and save file
            SerialNumberOverrideFile.Descendants("SerialNumberList").FirstOrDefault().Add(new XElement("SerialNumber", serialNumber));

            SerialNumberOverrideFile.Save(SerialNumberOverrideFilePath);
        }

        private void AddSerialNumberToNewFile(string serialNumber)
        {
            // Replaces the cached document too, so later lookups see the new serial number without
            // reloading.
            _SerialNumberOverrideFile = new XDocument();
            var serialNumberList = new XElement("SerialNumberList");
            var newSerialNumberElement = new XElement("SerialNumber", serialNumber);
            serialNumberList.Add(newSerialNumberElement);
            _SerialNumberOverrideFile.Add(serialNumberList);

            _SerialNumberOverrideFile.Save(SerialNumberOverrideFilePath);
        }

        /// <summary>
        /// Returns false with a null match until CreateCatalogList has been called; otherwise the
        /// first allowed catalog in list order wins.
        /// </summary>
        public bool AreInstrumentAndCatalogCompatible(IMarketedHearingAidConfiguration marketedHAC, out ICatalogDef matchingCatalogDef)
        {
            if (CatalogList is null)
            {
                matchingCatalogDef = null;
                return false;
            }

            foreach (ICatalogDef item in CatalogList)
            {
                if (PRINOZO.App.HearingAid.ReadabilityRules.ApplicationCatalogIsAllowedToRead(item.CatalogID, marketedHAC))
                {
                    matchingCatalogDef = item;
                    return true;
                }
            }

            matchingCatalogDef = null;
            return false;
        }

        #endregion

        #region Static Utility Methods

        /// <summary>
        /// Checks run in order and the first that passes decides: unrestricted flag, legacy
        /// product, ReadAllBrands config, preferences catalog, the catalog's serial list, then the
        /// serial override file.
        /// </summary>
        public static bool IsDiscoveryInfoCompatibleWithCatalog(IAidDiscoveryData discoveryInfo)
        {
            var logger = BasicLogManager.GetLogger(typeof(CatalogService));

            // Check on any Brand for Legacy Inspire models
            if (discoveryInfo.AllowedToBeReadByAnyZenrovioInspire)
            {
                logger.Info($"{"Readability Explanation".MakeSummaryString()} - This aid (S/N: {discoveryInfo?.SerialNumber}) has the 'Hearing Aid Unrestricted' checkbox checked so any Brand of Pro Fit can read this aid.");
                return true;
            }

            // Check if it's a Legacy Inspire product 
            // (this also serves as the backup in case the value of the 'Hearing Aid Unrestricted' checkbox wasn't set when it should've been)
            if (discoveryInfo.IsLegacyInspireProduct)
            {
                logger.Info($"{"Readability Explanation".MakeSummaryString()} - This aid (S/N: {discoveryInfo?.SerialNumber}) is a Legacy Inspire product.");
                return true;
            }

            // A missing configuration or empty product key rejects the aid before any override
            // file is consulted.
            var productLineStringKey = discoveryInfo.MarketedHearingAidConfiguration?.MarketedProductNameStringKey;
            if (Default.DoesProductLineDataExist(productLineStringKey))
            {
                // Check to see if there's a global (this computer) override which allows all instruments to be read
                if (BrandOverrideConfigTurnedOn())
                {
                    // The ReadAllBrands explanation is logged once per process through a static
                    // flag, not for every aid.
                    if (_logReadAllBrandsReadabilityExplanation)
                    {
                        logger.Info($"{"Readability Explanation".MakeSummaryString()} - This computer has the ReadAllBrands config flag turned on.");
                        _logReadAllBrandsReadabilityExplanation = false;
                    }
                    return true;
                }

                ICatalogDef localCatalogDef;
                if (Default.AreInstrumentAndCatalogCompatible(discoveryInfo.MarketedHearingAidConfiguration, out localCatalogDef))
                {
                    // A match through the preferences catalog returns without logging; a match
                    // through an override catalog also needs the serial number listed under it.
                    if (localCatalogDef.IsCatalogIdFromPreferences)
                    {
                        return true;
                    }

                    //The Catalog Override was controlled where ZenrovioHQ approved the instrument to be read so did not set a specific Override for the serial number.
                    if (Default.IsSerialNumberPresentInCatalogOverrideFile(localCatalogDef.CatalogID, discoveryInfo.SerialNumber))
                    {
                        logger.Info($"{"Readability Explanation".MakeSummaryString()} - This aid (S/N: {discoveryInfo?.SerialNumber}) was found in the CatalogOverride.xml file (provided by Zenrovio HQ) so is allowed to be read.");
                        return true;
                    }
                }
                else
                {
                    // don't log if locale is invalid, we know the test scripts do this and they don't need to be logged
                    try
                    {
                        int prefCatalog = ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetCatalogID(TranslationContext.CurrentTargetAudience);
                        logger.Info(string.Create(CultureInfo.InvariantCulture, $"{"Readability Explanation".MakeSummaryString()} - This aid (S/N: {discoveryInfo?.SerialNumber}) failed the Readability Rules.  Catalog of aid is {discoveryInfo.MarketedHearingAidConfiguration.CatalogId}" +
                                    $"({discoveryInfo.MarketedHearingAidConfiguration.CatalogName})" +
                                    $" and Catalog of Pro Fit is {prefCatalog}."));
                    }
                    catch { }
                }

                // Reached when catalogs match but the serial is not under the override catalog, or
                // when no catalog matches; the Add Code override can still allow the read.
                if (Default.IsSerialNumberOverrideValid(discoveryInfo.SerialNumber))
                {
                    logger.Info($"{"Readability Explanation".MakeSummaryString()} - This aid (S/N: {discoveryInfo?.SerialNumber}) was found in the SerialNumberOverride.xml file so is allowed to be read.  This was due to a previous usage of the Add Code dialog.");
                    return true;
                }
            }
            else
            {
                logger.Info($"{"Readability Explanation".MakeSummaryString()} - This aid (S/N: {discoveryInfo?.SerialNumber}) has a ProductLine which is not recognized.  Key={productLineStringKey}");
            }

            return false;
        }
        
        private static bool _logReadAllBrandsReadabilityExplanation = true;

        private static bool BrandOverrideConfigTurnedOn()
        {
            return AppConfigSettings.GetAppSettingBool("ReadAllBrands") ?? false;
        }
        
        /// <summary>
        /// Only checks that the key is non-empty; it does not look the key up anywhere.
        /// </summary>
        public bool DoesProductLineDataExist(string productLineStringKey)
        {
            return !string.IsNullOrEmpty(productLineStringKey);
        }

        /// <summary>
        /// Gets if the serial number is listed under the given Catalog in the Catalog Override file.
        /// </summary>
        public bool IsSerialNumberPresentInCatalogOverrideFile(int catalogID, string serialNumber)
        {
            if (!CatalogOverrideFileExists)
                return false;

            // CatalogID is compared as text against the invariant form of the integer, so a file
            // value like "007" or " 7" does not match 7, although CreateCatalogList parsed it.
            foreach (var catalogDef in CatalogOverrideFile.Descendants("Catalog").Where(c => c.Attribute("CatalogID") is not null && c.Attribute("CatalogID").Value == catalogID.ToString(CultureInfo.InvariantCulture)))
            {
                if (catalogDef is not null)
                {
                    // Serial numbers must match exactly, including case and whitespace.
                    if (catalogDef.Descendants("SerialNumber").Any(sn => sn.Value == serialNumber))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsSerialNumberOverrideValid(string serialNumber)
        {
            if (!SerialNumberOverrideFileExists)
                return false;
            
            // Searches SerialNumber elements anywhere in the file with an exact text match.
            return SerialNumberOverrideFile.Descendants("SerialNumber").FirstOrDefault(sn => sn.Value == serialNumber) is not null;
        }

        #endregion
    }
}
