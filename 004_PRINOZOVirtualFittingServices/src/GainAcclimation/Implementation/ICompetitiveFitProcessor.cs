namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    /// <summary>
    /// Represents an interface for a competitive fit processor.
    /// </summary>
    public interface ICompetitiveFitProcessor
    {
        /// <summary>
        /// The competitive fit state is entered if the feature is enabled.
        /// </summary>
        void EnterCompetitiveFit();

        /// <summary>
        /// The competitive fit state is exited if the feature is enabled.
        /// </summary>
        void LeaveCompetitiveFit();
    }
}
