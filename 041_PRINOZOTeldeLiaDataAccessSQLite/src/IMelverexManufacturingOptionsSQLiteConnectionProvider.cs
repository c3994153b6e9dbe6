using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// The Melverex manufacturing options export (ManufacturingOptionsMelverexExport.db).
    /// </summary>
    public interface IMelverexManufacturingOptionsSQLiteConnectionProvider : ISQLiteConnectionProvider
    {
    }
}
