namespace PRINOZO.VirtualFitting.Services.Environments.Factory.SubServices
{
    using Environments;
    using Features.FeedbackCancellation;
    using Framework;
    using Implementation.SubServices;
    using System;

    /// <summary>
    /// Factory for the <see cref="FeedbackCancellerEnvironmentsSubService"/>.
    /// </summary>
    public class FeedbackCancellerEnvironmentsSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override Type ComponentType => typeof(IEnvironmentsSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Unlike the other sub-service factories, this one does not need the environments
            // feature, so it can be registered on devices without environment support.
            return new FeedbackCancellerEnvironmentsSubService();
        }

        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // requires the feedback cancellation feature only since the feature does not have the own preset
            return context.IsFeatureSupported<IFeedbackCancellationFeature>();
        }
    }
}
