namespace PRINOZO.Fitting.Services.Framework
{
    /// <summary>
    /// Marks a service that a <see cref="FittingServiceFactory"/> creates for a hearing-aid controller.
    /// </summary>
    public interface IFittingService
    {
    }
}
