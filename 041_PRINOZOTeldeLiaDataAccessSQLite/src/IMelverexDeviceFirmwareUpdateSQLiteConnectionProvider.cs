using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;

namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    /// <summary>
    /// The Melverex firmware update export (FirmwareUpgradeMelverexExport.db): the product update paths and their firmware.
    /// </summary>
    public interface IMelverexDeviceFirmwareUpdateSQLiteConnectionProvider : ISQLiteConnectionProvider
    {
    }
}
