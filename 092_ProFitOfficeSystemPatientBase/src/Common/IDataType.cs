
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The data type of an action.
    /// </summary>
    public interface IDataType
    {
        short Code { get; }
        short Format { get; set; }
        short FormatExt { get; set; }
    }
}
