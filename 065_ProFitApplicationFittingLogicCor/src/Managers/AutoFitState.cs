/*
 * The AutoFit support and run status; the result cache keeps one per side.
 */
namespace ProFit.Application.FittingLogicCore.Managers
{
    public enum AutoFitState
    {
        NotSupported,
        NotRun,
        Run
    }
}
