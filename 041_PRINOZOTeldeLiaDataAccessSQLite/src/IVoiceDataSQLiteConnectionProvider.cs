using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// The voice data master export and the per language, gender and generation voice exports.
    /// </summary>
    public interface IVoiceDataSQLiteConnectionProvider
    {
        string Path { get; }

        ISQLiteConnection GetConnection();

        ISQLiteConnection GetConnectionSingleLanguageGenderGeneration(string language, string gender, string generation);
    }
}
