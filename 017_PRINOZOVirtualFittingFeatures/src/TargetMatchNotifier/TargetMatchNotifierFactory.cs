/*
 * Supplies the notifier as the ITargetMatchNotifier component for every feature context, returning
 * a new instance on each call without reading the context.
 */
using System;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.TargetMatchNotifier
{
    public class TargetMatchNotifierFactory: FeatureFactory
    {
        public override Type ComponentType
        {
            get { return typeof(ITargetMatchNotifier); }
        }

        public override object CreateComponent(FeatureFactoryContext context)
        {
            return new TargetMatchNotifier();
        }
        
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            return true;
        }
    }
}
