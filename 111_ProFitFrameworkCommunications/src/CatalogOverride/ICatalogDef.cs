/*
 * Holds a catalog ID and a flag saying whether that ID came from preferences.
 */
namespace ProFit.Framework.Communications.CatalogOverride;

public interface ICatalogDef
{
    #region Property declarations

    int CatalogID { get; set; }
    bool IsCatalogIdFromPreferences { get; set; }

    #endregion
}
