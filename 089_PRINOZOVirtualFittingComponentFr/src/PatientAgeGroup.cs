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
        Adult
    }
}
