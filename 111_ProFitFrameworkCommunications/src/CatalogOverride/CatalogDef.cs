/*
 * A settable catalog ID paired with a flag marking its source.
 */
namespace ProFit.Framework.Communications.CatalogOverride
{
    public class CatalogDef : ICatalogDef
    {
        public int CatalogID { get; set; }
        public bool IsCatalogIdFromPreferences { get; set; }
    }
}
