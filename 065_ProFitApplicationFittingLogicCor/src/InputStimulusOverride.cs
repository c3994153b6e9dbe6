/*
 * Stimulus kind forced over the default, where None, the zero value, means no override.
 */
namespace ProFit.Application.FittingLogicCore
{
    public enum InputStimulusOverride
    {
        None,
        Speech,
        Sinusoid
    }
}
