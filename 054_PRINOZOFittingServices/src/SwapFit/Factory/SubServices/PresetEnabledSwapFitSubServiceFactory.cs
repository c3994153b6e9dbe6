using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    /// <summary>
    ///     Factory used to create a new instance of <see cref="ISwapFitSubService" />
    /// </summary>
    public class PresetEnabledSwapFitSubServiceFactory : FittingServiceFactory
    {
        /// <summary>
        ///     Is the feature available on the current configuration.
        /// </summary>
        /// <param name="context">Context for the factory.</param>
        /// <returns>True if the Feature is active.</returns>
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // One matching feature is enough. An empty list means no preset helper is created.
            return context.VirtualFittingFeatures.Any(feature => feature is IPresetEnabledFeature);
        }

        /// <summary>
        ///     Creates a new instance of <see cref="ISwapFitSubService" />
        /// </summary>
        /// <param name="context">Context for the factory.</param>
        /// <returns>The new instance of <see cref="ISwapFitSubService" />.</returns>
        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // The context is ignored, so each call yields a new helper with no shared state.
            return new PresetEnabledSwapFitSubService();
        }

        /// <summary>
        ///     Type of component the factory creates
        /// </summary>
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);
    }
}
