
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// What the module was launched with: its id and the action to open.
    /// </summary>
    public interface IPatientBaseLaunchInfo
    {
        IPatientBaseAction Action { get; }
        int ModuleId { get; }
    }
}
