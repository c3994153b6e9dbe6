using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// The Melverex parameter values export (ParameterValuesMelverexExport.db): the Piccolo parameter sets and manufacturing variations.
    /// </summary>
    public interface IMelverexParameterValuesSQLiteConnectionProvider : ISQLiteConnectionProvider
    {
    }
}
