namespace PRINOZO.VirtualFitting.Features.PatientInfo
{
    /// <summary>
    /// Represents the source of an audiogram.
    /// </summary>
    public enum AudiogramSource
    {
        /// <summary>
        /// The source is a FIT session.
        /// </summary>
        Fitting,

        /// <summary>
        /// The source is an in-situ connection.
        /// </summary>
        InSitu,

        /// <summary>
        /// The source is manufacturing.
        /// </summary>
        Manufacturing
    }
}
