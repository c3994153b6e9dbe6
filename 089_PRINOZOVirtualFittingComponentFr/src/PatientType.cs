namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Patient category used by the fitting formulas.
    /// </summary>
    public enum PatientType
    {
        Adult,
        Pediatric,

        // 096 DSLIOOptions: the DSL v5 options' name of the pediatric patient
        Child = Pediatric,
    }
}
