namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// Works out the step sizes of a volume control and how many steps are left each way from its current position.
    /// </summary>
    public interface IGainStepsCalculator
    {
        int SmallestStepSize { get; }

        int LargestStepSize { get; }

        int CurrentStepSize { get; }

        int NumberOfUsableStepsUpward { get; }

        int NumberOfUsableStepsDownward { get; }
    }
}
