/*
 * Two-value graph mode enum; an unset field defaults to FrequencyOutput, its zero value.
 */
namespace ProFit.Application.Main
{
    // Used to decide whether to display the frequency response of the simulated fitting instrument vs. the
    // frequency gain.
    public enum GraphDisplayType
    {
        FrequencyOutput,
        FrequencyGain
    }
}
