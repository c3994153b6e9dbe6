using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    /// <summary>
    ///     Factory used to create a new instance of <see cref="ISwapFitSubService" />
    /// </summary>
    public class MeasuredRealEarDataSwapFitSubServiceFactory
    {
        /// <summary>
        ///     Creates a new instance of<see cref="ISwapFitSubService" />
        /// </summary>
        /// <returns>The new instance of <see cref="ISwapFitSubService" />.</returns>
        public object CreateComponent(FittingServiceFactoryContext context)
        {
            // The context is not read here, so a new helper is returned even if support was never
            // checked first.
            return new MeasuredRealEarDataSwapFitSubService();
        }

        /// <summary>
        ///     Is the feature available on the current configuration.
        /// </summary>
        /// <param name="context">Context for the factory.</param>
        /// <returns>True if the Feature is active.</returns>
        public bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // True if any feature implements the interface. This class does not derive from the
            // factory base class, so these members are plain methods rather than overrides.
            return context.VirtualFittingFeatures.Any(feature => feature is IMeasuredRealEarDataFeature);
        }

        /// <summary>
        ///     Type of component the factory creates
        /// </summary>
        public Type ComponentType { get; } = typeof(ISwapFitSubService);
    }
}
