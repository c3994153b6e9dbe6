
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The sessions of a patient.
    /// </summary>
    public interface ISessions : IEntity
    {
        int Count { get; }

        ISession GetSession(int index);
    }
}
