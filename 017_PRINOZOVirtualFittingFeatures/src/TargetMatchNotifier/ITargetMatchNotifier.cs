using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.TargetMatchNotifier
{
    /// <summary>
    /// Defines an API for a Feature that provides notification before and after a target match is run.
    /// </summary>
    /// <seealso cref="IFeature" />
    public interface ITargetMatchNotifier : IFeature
    {
        /// <summary>
        /// Gets a value indicating whether the target match is in progress.
        /// </summary>
        bool TargetMatchInProgress { get; }

        /// <summary>
        /// Occurs when [target match in progress changed].
        /// </summary>
        event EventHandler TargetMatchInProgressChanged;

        /// <summary>
        /// Gets the target match context.
        /// </summary>
        TargetMatchContext? TargetMatchContext { get; }
    }
}
