using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    /// <summary>
    ///     Factory used to create a new instance of <see cref="ISwapFitSubService" />
    /// </summary>
    public class MecoSwapFitSubServiceFactory : FittingServiceFactory
    {
        /// <summary>
        ///     Creates a new instance of <see cref="ISwapFitSubService" />
        /// </summary>
        /// <param name="context">Context for the factory.</param>
        /// <returns>The new instance of <see cref="ISwapFitSubService" />.</returns>
        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // The context is ignored, so each call returns a new helper instance.
            return new MecoSwapFitSubService();
        }

        /// <summary>
        ///     Is the feature available on the current configuration.
        /// </summary>
        /// <param name="context">Context for the factory.</param>
        /// <returns>True if the Feature is active.</returns>
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // True as soon as any feature implements the interface. An empty feature list yields
            // false.
            return context.VirtualFittingFeatures.Any(feature => feature is IMecoFeature);
        }

        /// <summary>
        ///     Type of component the factory creates
        /// </summary>
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);
    }
}
