using System;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// A class to contain the arguments of the event that defines that an adjustment position change has failed
    /// and clean up needs to occur
    /// </summary>
    public class PostAdjustmentPositionChangeCleanupRequiredEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the provider that performs the clean up after the position change
        /// </summary>
        public IPostAdjustmentPositionChangeProvider PostAdjustmentPositionChangeProvider { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PostAdjustmentPositionChangeCleanupRequiredEventArgs(IPostAdjustmentPositionChangeProvider postChangeProvider)
        {
            // The provider is handed to handlers so they can run the cleanup after a failed
            // position change.
            PostAdjustmentPositionChangeProvider = postChangeProvider;
        }
    }
}
