namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Age group of the patient.
    /// </summary>
    public enum PatientAgeGroup
    {
        Child,
        Preteen,
        Teenager,
        Adult,
        // Names the application's callers use: the youngest group, an age not known, and teen for teenager.
        Infant,
        Unknown,
        // Groups of the default transient noise reduction table; NotAChild is the default of an unread aid.
        GeriatricAdult,
        PediatricAdult,
        Pediatric,
        // The pediatric groups the directionality best fit rules name (pre-school, buffered pre-school, school age).
        PediatricPreSchoolNormal,
        PediatricPreSchoolBuffered,
        PediatricSchoolAgeNormal,
        Teen = Teenager,
        NotAChild = Adult
    }
}
