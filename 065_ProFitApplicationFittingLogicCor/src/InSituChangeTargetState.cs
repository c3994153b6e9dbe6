/*
 * Three-state value for in-situ targets, with Unknown as the zero default.
 */
namespace ProFit.Application.FittingLogicCore
{
    public enum InSituChangeTargetState
    {
        Unknown,
        NotUsingInSituChangeTargets,
        CurrentlyUsingInSituTargets
    };
}
