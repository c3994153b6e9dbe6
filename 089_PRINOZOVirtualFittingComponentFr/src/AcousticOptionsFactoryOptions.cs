/*
 * A single init-only flag record: Fitting requires FBC stimulus data and Patient does not.
 */
namespace PRINOZO.VirtualFitting.ComponentFramework.Data;

public record AcousticOptionsFactoryOptions
{
    private bool requireFbcStimulusData;

    public bool RequireFbcStimulusData
    {
        get => requireFbcStimulusData;
        init => requireFbcStimulusData = value;
    }
}
