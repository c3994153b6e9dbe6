
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The data type of an action: code, format and format extension.
    /// </summary>
    public interface IPatientBaseDataType
    {
        short Code { get; set; }
        short Format { get; set; }
        short FormatExt { get; set; }
    }
}
