/*
 * Pairs a Tier with its display text, forming one entry of the list from which a user picks the
 * target tier.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Application.FittingViews.DeviceUpdate
{
    public class SelectableTier
    {
        public string DisplayName { get; set; }

        public Tier Tier { get; set; }
    }
}
