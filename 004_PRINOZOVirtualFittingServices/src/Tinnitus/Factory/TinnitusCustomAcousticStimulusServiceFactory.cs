/*
 * Builds the custom acoustic stimulus service when any feature in the context is a tinnitus
 * feature with a custom stimulus sub-feature. The as cast turns other features into null, so they
 * are skipped; Features itself is not null-checked.
 */
namespace PRINOZO.VirtualFitting.Services.Tinnitus.Factory
{
    using System;
    using System.Linq;
    using Features.Framework;
    using Features.Tinnitus;
    using Services.Framework;
    using Services.Tinnitus.Implementation;

    public class TinnitusCustomAcousticStimulusServiceFactory : VirtualFittingServiceFactory
    {
        public override Type ComponentType => typeof(ITinnitusCustomAcousticStimulusService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            return new TinnitusCustomAcousticStimulusService();
        }

        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return context.Features.Any(f => (f as ITinnitusFeature)?.CustomStimulusSubFeature != null);
        }
    }
}
