/*
 * Declares one call that updates the Ahl thresholds, taking and returning nothing.
 */
namespace PRINOZO.VirtualFitting.Features.AEC
{
    public interface IAhlThresholdAccess
    {
        void UpdateAhlThresholds();
    }
}
