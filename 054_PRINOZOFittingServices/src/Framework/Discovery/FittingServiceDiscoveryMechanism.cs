namespace PRINOZO.Fitting.Services.Framework.Discovery
{
    using Common.ComponentFramework;

    /// <summary>
    /// Implementation of <see cref="ComponentDiscoveryMechanism{TFactory,TContext}"/> for <see cref="FittingServiceFactory"/>.
    /// </summary>
    public abstract class FittingServiceDiscoveryMechanism : ComponentDiscoveryMechanism<FittingServiceFactory, FittingServiceFactoryContext>
    {
    }
}
