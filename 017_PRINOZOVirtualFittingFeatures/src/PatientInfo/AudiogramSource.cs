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
        Manufacturing,

        // 065: the fitting logic's names (an audiogram entered by hand is the fitting's; Unknown, which
        // it maps apart from ManualEntry, the audiogram the aid came with)
        Default = Fitting,
        ManualEntry = Fitting,
        InSituAudiometry = InSitu,
        Unknown = Manufacturing,

        // 052: members the MVC controllers and models name
        Manual = ManualEntry,

        // 096 Reports: the fitting report's names for the sources the aid reports (the in-situ audiogram
        // the fitting writes, the aid's own)
        Merge = InSitu,
        Flat = Manufacturing,
    }
}
