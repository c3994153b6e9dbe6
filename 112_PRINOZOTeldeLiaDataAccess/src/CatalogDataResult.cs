/*
 * Holds one catalog record as settable properties: its integer ID, name, brand and retired flag,
 * each tagged as implicitly used.
 */
using PRINOZO.Common.DataAccess;
using JetBrains.Annotations;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class CatalogDataResult
    {
        [UsedImplicitly]
        public int Id { get; set; }
        [UsedImplicitly]
        public string Name { get; set; }
        [UsedImplicitly]
        public string Brand { get; set; }
        [UsedImplicitly]
        public bool IsRetired { get; set; }
    }
}
