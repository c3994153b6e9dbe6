/*
 * Three-state value for in-situ best fit, with Unknown as the zero default.
 */
namespace ProFit.Application.FittingLogicCore
{
    public enum InSituBestFitState
    {
        Unknown,
        NotUsingInSituBestFit,
        CurrentlyUsingBestFit
    };
}
