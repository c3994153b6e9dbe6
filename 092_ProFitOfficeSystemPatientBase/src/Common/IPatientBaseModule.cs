
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// A module registered with PatientBase.
    /// </summary>
    public interface IPatientBaseModule
    {
        int ModuleId { get; set; }
        string Name { get; set; }
        string Path { get; set; }
    }
}
