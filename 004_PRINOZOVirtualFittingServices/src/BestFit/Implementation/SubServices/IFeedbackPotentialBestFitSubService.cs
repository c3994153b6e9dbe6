using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// Provides an interface for the BestFit sub process that manages the feedback potential of a preset.
    /// </summary>
    public interface IFeedbackPotentialBestFitSubService : IVirtualFittingSubService, IVirtualFittingService
    {
        /// <summary>
        /// Manages the feedback potential for a preset using the BestFit preferences.
        /// </summary>
        /// <param name="presetIndex">The preset to process.</param>
        /// <param name="preferences">Indicates whether to enable a subset of the sub processes that the BestFit service executes.</param>
        void ManageFeedbackPotentialForPreset(int presetIndex, BestFitPreferences preferences);

        /// <summary>
        /// Manages the feedback potential for a preset using the specified operation.
        /// </summary>
        /// <param name="presetIndex">The preset to process.</param>
        /// <param name="managementOperation">The feedback potential management operation to perform.</param>
        void ManageFeedbackPotentialForPreset(int presetIndex, FeedbackPotentialManagementOperation managementOperation);
    }
}
