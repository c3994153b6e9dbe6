namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation
{
    /// <summary>
    /// Provides types of results of wear detection algorithm
    /// </summary>
    public enum WearDetectionResult
    {
        /// <summary>
        /// The hearing aid is inserted in the ear
        /// </summary>
        Normal = 0,

        /// <summary>
        /// The patients ears are not in the ear
        /// </summary>
        NotInTheEar = 1
    }
}
