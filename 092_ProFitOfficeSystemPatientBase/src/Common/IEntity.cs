
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// An entity of the module API that may be unset (no patient selected, no user logged on).
    /// </summary>
    public interface IEntity
    {
        bool IsSet();
    }
}
