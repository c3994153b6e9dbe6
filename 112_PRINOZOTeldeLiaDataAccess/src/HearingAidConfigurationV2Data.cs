/*
 * Groups a catalog ID, master marketing line ID and hearing aid configuration ID.
 */
namespace PRINOZO.TeldeLia.DataAccess
{
    public class HearingAidConfigurationV2Data
    {
        public int CatalogId { get; set; }

        public int MasterMarketingLineId { get; set; }

        public int HearingAidConfigurationId { get; set; }
    }
}
