/*
 * Yes/no helpers. A support level counts as supported unless it is NotSupported, and the tinnitus
 * wizard counts as running for any status except None.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    public static class SupportLevelExtensions
    {
        public static bool IsSupported(this SupportLevel level)
        {
            return level != SupportLevel.NotSupported;
        }
    }

    public static class TinnitusWizardStatusExtensions
    {
        public static bool IsRunning(this TinnitusWizardStatus status)
        {
            return status != TinnitusWizardStatus.None;
        }
    }
}
