/*
 * Tinnitus wizard steps, where None is an alias equal to NotRunning, which is zero.
 */
namespace ProFit.Application.FittingLogicCore
{
    public enum TinnitusWizardStatus
    {
        NotRunning,
        MinimumDetectionLevel,
        MinimumMaskingLevel,

        // 065: no wizard running
        None = NotRunning,
    }
}
