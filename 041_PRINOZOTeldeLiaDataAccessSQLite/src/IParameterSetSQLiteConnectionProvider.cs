using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// The parameter set manager export (PsmExport.db) the parameter sets of products before Piccolo come from.
    /// </summary>
    public interface IParameterSetSQLiteConnectionProvider : ISQLiteConnectionProvider
    {
    }
}
