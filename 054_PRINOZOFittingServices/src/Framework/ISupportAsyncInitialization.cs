namespace PRINOZO.Fitting.Services.Framework
{
    using System.Threading.Tasks;

    /// <summary>
    /// A fitting service that the hearing-aid controller factory initializes once all services are created.
    /// </summary>
    public interface ISupportAsyncInitialization
    {
        Task InitializeAsync();
    }
}
