using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using System;
using System.Linq;

namespace PRINOZO.Fitting.Services.FeedbackCancellation.Factory
{
    /// <summary>
    /// Constructs new initialization services that interacts with the device in order to configure Feedback Management Features.
    /// </summary>
    public class FeedbackCancellationInitializationServiceFactory : FittingServiceFactory
    {
        /// <summary>
        /// The type of the component the factory provides.<see cref="FittingServiceFactory.ComponentType"/>.
        /// </summary>
        public override Type ComponentType { get; } = typeof(IFeedbackCancellationInitializationService);
        /// <summary>
        /// To check weather this particular Initialization Service supports given device.<see cref="FittingServiceFactory.IsComponentSupportedFor"/>.
        /// </summary>
        /// <param name="context">The context with all essential collaborators needed by a fitting service.</param>
        /// <returns>true - if any of the Feedback Features has omni-directional output present else false</returns>
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Only the first feedback cancellation feature is considered; when none is registered,
            // the null-conditional below makes the check fail instead of throwing.
            var fbcFeature = context.VirtualFittingFeatures.OfType<IFeedbackCancellationFeature>().FirstOrDefault();
            // Support requires real hardware, an omni-off max stable gain curve, and a device that
            // is not a CROS transmitter; any one failing hides the service.
            return !context.IsSimulated
                   && fbcFeature?.OmniOffMaxStableDigitalGainCurve != null
                   && context.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.Transmitter;
        }
        /// <summary>
        /// Create an instance of a service which supports interactions with the Feedback Management feature of the hearing aid.<see cref="FittingServiceFactory.CreateComponent"/>.
        /// </summary>
        /// <param name="context">The context with all essential collaborators needed by a fitting service.</param>
        /// <returns>An instance of <see cref="FeedbackCancellationInitializationService"/>.</returns>
        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // Only the logger is passed here; the remaining collaborators are filled later through
            // the NeedsDependency fields before OnDependenciesResolved runs.
            return new FeedbackCancellationInitializationService(context.Logger);
        }
    }
}
