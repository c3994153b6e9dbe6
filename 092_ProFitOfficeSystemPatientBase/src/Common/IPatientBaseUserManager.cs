
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// Manages the user accounts of the PatientBase database.
    /// </summary>
    public interface IPatientBaseUserManager
    {
    }
}
