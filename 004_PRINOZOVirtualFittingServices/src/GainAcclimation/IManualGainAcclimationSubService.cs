namespace PRINOZO.VirtualFitting.Services.GainAcclimation
{
    /// <summary>
    /// The part of the gain acclimation service that applies the experience level the user chooses.
    /// </summary>
    public interface IManualGainAcclimationSubService
    {
    }
}
