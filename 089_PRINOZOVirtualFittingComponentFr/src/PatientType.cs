namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Patient category used by the fitting formulas.
    /// </summary>
    public enum PatientType
    {
        Adult,
        Pediatric
    }
}
