/*
 * Runs a feature command on a side that may be cancelled, taking its input as a plain object
 * parameter. Events report the step before start, the start, progress, completion and unexpected
 * exceptions that were swallowed. InProgress and IsCommandAvailable let callers check state before
 * beginning.
 */
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.FittingLogicCore
{
    public interface IFeatureCommandExecutor
    {
        event EventHandler<SideEventArgs> PreFeatureCommandInitiated;
        event EventHandler<SideEventArgs> FeatureCommandInitiated;
        event EventHandler<FeatureCommandCompletedEventArgs> FeatureCommandCompleted;
        event FeatureCommandProgressEventHandler FeatureCommandProgress;
        event UnexpectedExceptionEatenEventHandler UnexpectedExceptionEaten;

        void SetFeatureParameter(object featureParameter);
        void Begin(FittingSide side);
        void Cancel();
        bool IsCommandAvailable(FittingSide side);
        bool InProgress { get; }
        /// <summary>
        /// Maps a requested side to the side the feature can actually run on, which may differ.
        /// </summary>
        FittingSide DetermineValidSideForFeature(FittingSide side);
    }
}
