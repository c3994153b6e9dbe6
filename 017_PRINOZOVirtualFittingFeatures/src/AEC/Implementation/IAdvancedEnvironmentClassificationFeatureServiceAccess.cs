/*
 * Exposes one call that refreshes the private binaural noise reduction ear-to-ear sync setting.
 */
namespace PRINOZO.VirtualFitting.Features.AEC.Implementation
{
    public interface IAdvancedEnvironmentClassificationFeatureServiceAccess
    {
        void UpdatePrivateIsBinauralNoiseReductionSyncEarToEarEnabled();
    }
}
