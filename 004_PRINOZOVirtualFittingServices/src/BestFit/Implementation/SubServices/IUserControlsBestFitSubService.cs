namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// Provides an interface for the User Controls BestFit sub process.
    /// </summary>
    public interface IUserControlsBestFitSubService
    {
        /// <summary>
        /// Overrides Default UserControls On InitialFitting For Some Catalogs.
        /// </summary>
        void OverrideDefaultUserControlsOnInitialFittingForSomeCatalogs();
    }
}
