/*
 * Adds the catalog id and master marketing line id to the configuration key.
 */
namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IMarketedHearingAidConfigurationKey : IHearingAidConfigurationKey
    {
        int CatalogId { get; }
        int MasterMarketingLineId { get; }
    }
}
