/*
 * Builds the PC discovery mechanisms the framework uses. Only the virtual fitting one gets extra
 * setup: its target generation service factory is looked up among the available components and
 * configured from an app setting before the mechanism is returned. The other three are plain new
 * instances.
 */
using System.Linq;
using PRINOZO.App.HearingAid.PC;
using PRINOZO.App.HearingAid.PC.Discovery;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Factory;
using ProFit.Framework.Configuration;

namespace ProFit.Framework.Utils;

public class DiscoveryMechanism
{
    public static PCVirtualFittingServiceDiscoveryMechanism GetVirtualFittingServiceDiscoveryMechanism()
    {
        var replacedServices = new PCVirtualFittingServiceDiscoveryMechanism();
        // Matches the exact runtime type, so a subclass of the factory is not picked up. If no
        // component matches, the mechanism is returned without changes.
        var tgsFactory = replacedServices
            .AvailableComponents()
            .FirstOrDefault(f => f.GetType() == typeof(TargetGenerationServiceFactory))
            as TargetGenerationServiceFactory;
        if (tgsFactory is not null)
        {
            // When the setting is absent, false is passed as the fallback value.
            tgsFactory.SkipApplyingMviToTarget = AppConfigSettings.GetAppSettingBool("SkipApplyingMviToTarget", false);
        }

        return replacedServices;
    }

    public static PCFeatureDiscoveryMechanism GetFeatureDiscoveryMechanism()
    {
        return new PCFeatureDiscoveryMechanism();
    }

    public static PCFittingServiceDiscoveryMechanism GetFittingServiceDiscoveryMechanism()
    {
        return new PCFittingServiceDiscoveryMechanism();
    }

    public static PCElectroAcousticModelDiscoveryMechanism GetEAModelDiscoveryMechanism()
    {
        return new PCElectroAcousticModelDiscoveryMechanism();
    }
}
