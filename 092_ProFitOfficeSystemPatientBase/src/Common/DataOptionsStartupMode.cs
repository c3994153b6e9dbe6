
namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// How the data options (database choice) view is opened.
    /// </summary>
    public enum DataOptionsStartupMode
    {
        Normal,
        EmptyDatabase = 2,
        UnsupportedDatabase,

        // Its openers' names: the login's switch of database is the options' normal one (a restart
        // follows the choice); the start's choice among inactive databases is made with none active.
        Login = Normal,
        OpenSelectedDatabase = EmptyDatabase,
    }
}
