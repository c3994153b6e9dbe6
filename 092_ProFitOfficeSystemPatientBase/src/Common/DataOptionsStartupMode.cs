
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// How the data options (database choice) view is opened.
    /// </summary>
    public enum DataOptionsStartupMode
    {
        Normal,
        Login,
        EmptyDatabase,
        UnsupportedDatabase,
        OpenSelectedDatabase,
    }
}
