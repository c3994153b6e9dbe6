
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The actions of a session.
    /// </summary>
    public interface IActions : IEntity
    {
        int Count { get; }

        IAction GetAction(int index);
    }
}
