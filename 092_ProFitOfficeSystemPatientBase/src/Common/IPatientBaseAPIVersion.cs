
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The file version of the PatientBase client.
    /// </summary>
    public interface IPatientBaseAPIVersion
    {
        int FileMajorPart { get; }
        int FileMinorPart { get; }
        int FileBuildPart { get; }
    }
}
