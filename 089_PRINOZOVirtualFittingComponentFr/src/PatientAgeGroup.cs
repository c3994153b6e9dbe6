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
        NotAChild = Adult,

        // Age groups the best fit sub-services, indicators and feedback cancellation (004, 039, 054) name:
        // values of their own; Children, Adolescent and Senior read as Child, Teenager and GeriatricAdult.
        Children = Child,
        Adolescent = Teenager,
        Senior = GeriatricAdult,
        Normal = 16,
        Preschooler,
        Kindergarten,
        ElementarySchool,
        NonAdultBelow5,
        YoungChild,
        SchoolAge,
        PediatricAdaptive,
        PediatricOneTouch,

        // 042 Commands/Directors: names the commands and directors use (the pediatric subtitles' age groups)
        InfantAgeGroup = Infant,
        PediatricAgeGroup = Pediatric,
        GeriatricAgeGroup = GeriatricAdult,

        // members the application main part (042) uses
        Group1 = 12
    }
}
