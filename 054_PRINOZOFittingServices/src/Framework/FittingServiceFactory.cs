namespace PRINOZO.Fitting.Services.Framework
{
    using Common.ComponentFramework;

    /// <summary>
    /// A factory that decides whether its fitting service applies to a hearing-aid controller and creates it.
    /// </summary>
    public abstract class FittingServiceFactory : ComponentFactory<FittingServiceFactoryContext>
    {
    }
}
