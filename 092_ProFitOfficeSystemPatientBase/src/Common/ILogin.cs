
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// Logs a user on to the PatientBase database.
    /// </summary>
    public interface ILogin
    {
        ILoginData Login(string username, string password);
    }
}
