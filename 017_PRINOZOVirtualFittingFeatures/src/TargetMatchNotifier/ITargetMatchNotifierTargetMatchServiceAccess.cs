using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.TargetMatchNotifier
{
    /// <summary>
    /// Provides public access to internal functionality for <see cref="ITargetMatchNotifier"/>
    /// </summary>
    /// <seealso cref="IFeature" />
    public interface ITargetMatchNotifierTargetMatchServiceAccess : IFeature
    {
        /// <summary>
        /// Notifies the target match started.
        /// </summary>
        /// <param name="targetMatchContext">The target match context.</param>
        void NotifyTargetMatchStarted(TargetMatchContext targetMatchContext);

        /// <summary>
        /// Notifies the target match complete.
        /// </summary>
        void NotifyTargetMatchComplete();
    }
}
