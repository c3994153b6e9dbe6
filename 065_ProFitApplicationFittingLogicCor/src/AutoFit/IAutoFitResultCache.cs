#nullable enable

using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;

namespace ProFit.Application.FittingLogicCore.AutoFit;

/// <summary>
/// Provides incremental update caching and an event system to signal users when an autofit-related change has occurred.
/// </summary>
public partial interface IAutoFitResultCache
{
}

/// <summary>
/// Convenience queries built on IAutoFitResultCache.
/// </summary>
public static class IAutoFitResultCacheExtensions
{
    /// <summary>
    /// True if at least one side reports a running subroutine other than None.
    /// </summary>
    public static bool IsEitherSideRunningAutoFit(this IAutoFitResultCache cache)
    {
        return cache.CurrentRunningSubroutines.Any(r => r != AutoFitSubroutineType.None);
    }
}
