/*
 * Decides whether tinnitus features may run in a hearing-aid environment. Telephone-related,
 * telecoil loop, streaming and disabled environments are excluded, and every other position counts
 * as compatible.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    public static class EnvironmentExtensionsForTinnitus
    {
        public static bool IsTinnitusCompatible(this IReadOnlyAdjustment<EnvironmentName> environment)
        {
            return !(environment.Position.IsTelephoneRelatedEnvironment ||
                   environment.Position == EnvironmentName.TelecoilLoop ||
                   environment.Position == EnvironmentName.Streaming ||
                   environment.Position == EnvironmentName.Disabled);
        }
    }
}
