using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    /// <summary>
    ///     Factory used to create a new instance of <see cref="ISwapFitSubService" />
    /// </summary>
    public class IndicatorsSwapFitSubServiceFactory : FittingServiceFactory
    {
        /// <summary>
        ///     Is the feature available on the current configuration.
        /// </summary>
        /// <param name="context">Context for the factory.</param>
        /// <returns>True if the Feature is active.</returns>
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Matches on the interface type alone, so any feature implementing it, in any position
            // in the list, enables the helper.
            return context.VirtualFittingFeatures.Any(feature => feature is IIndicatorsFeature);
        }

        /// <summary>
        ///     Creates a new instance of <see cref="ISwapFitSubService" />
        /// </summary>
        /// <param name="context">Context for the factory.</param>
        /// <returns>The new instance of <see cref="ISwapFitSubService" />.</returns>
        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // The context is ignored, and every call builds a new indicators helper rather than
            // reusing one.
            return new IndicatorsSwapFitSubService();
        }

        /// <summary>
        ///     Type of component the factory creates
        /// </summary>
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);
    }
}
