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
        Teen = Teenager
    }
}
