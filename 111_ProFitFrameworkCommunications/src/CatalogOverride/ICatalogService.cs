using System.Xml.Linq;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Framework.Communications.CatalogOverride;

/// <summary>
/// Reads the catalog and serial-number override files and answers compatibility checks against
/// them.
/// </summary>
public interface ICatalogService
{
    #region Property Declarations

    string CatalogOverrideFilePath { get; }

    string SerialNumberOverrideFilePath { get; }

    /// <summary>
    /// Check these before reading the matching XDocument properties.
    /// </summary>
    bool CatalogOverrideFileExists { get; }

    bool SerialNumberOverrideFileExists { get; }

    XDocument CatalogOverrideFile { get; }

    XDocument SerialNumberOverrideFile { get; }

    List<ICatalogDef> CatalogList { get; }

    #endregion

    /// <summary>
    /// Fills out a list of catalog definitions compatibility catalogs of a given catalog
    /// </summary>
    /// <param name="inspireCatalogID">the parent catalog ID</param>
    void CreateCatalogList(int inspireCatalogID);

    /// <summary>
    /// Determines whether the hearing aids marketed basename is compatible with any of the discovered catalog id's from the catalog entries file
    /// </summary>
    /// <param name="marketedHAC">Base name of the hearing aid connected.</param>
    /// <param name="matchingCatalogDef">The catalog that the Instrument is compatible with.</param>
    bool AreInstrumentAndCatalogCompatible(IMarketedHearingAidConfiguration marketedHAC, out ICatalogDef matchingCatalogDef);

    /// <summary>
    /// Determines whether the product line string key exist in the product line data file.
    /// </summary>
    /// <param name="productLineStringKey">The product line string key.</param>
    bool DoesProductLineDataExist(string productLineStringKey);

    /// <summary>
    /// Determines whether the serial number is a marketed aid in the currently active catalog
    /// </summary>
    /// <param name="catalogID">The catalog identifier of interest</param>
    /// <param name="serialNumber">The serial number have verified</param>
    bool IsSerialNumberPresentInCatalogOverrideFile(int catalogID, string serialNumber);

    /// <summary>
    /// Does the hearing aid serial number check against all the catalogs loaded into Profit
    /// </summary>
    /// <param name="serialNumber">The serial number being checked</param>
    bool IsSerialNumberOverrideValid(string serialNumber);

    /// <summary>
    /// Records a serial number so that later override checks accept it.
    /// </summary>
    void AddSerialNumberOverride(string serialNumber);
}
