namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The role of a PatientBase user; None is no access.
    /// </summary>
    public enum PatientBaseRole
    {
        None = 0,
        Technician,
        Administrator,
        Admin = Administrator,
        SupportUser,
        ZenrovioEAUser,
    }
}
