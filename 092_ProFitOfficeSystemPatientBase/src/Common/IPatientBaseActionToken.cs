
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// Identifies the action a module is launched with.
    /// </summary>
    public interface IPatientBaseActionToken
    {
    }
}
