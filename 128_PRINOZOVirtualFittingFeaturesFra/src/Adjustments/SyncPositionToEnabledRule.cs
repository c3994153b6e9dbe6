/*
 * A rule that sets a bool adjustment's position to match whether another adjustment is enabled.
 */
namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public static class SyncPositionToEnabledRule<T>
    {
        public static void Apply(IReadOnlyAdjustment<T> changingAdjustment, IAdjustment<bool> affectedAdjustment)
        {
            affectedAdjustment.Position = changingAdjustment.Enabled;
        }
    }
}
