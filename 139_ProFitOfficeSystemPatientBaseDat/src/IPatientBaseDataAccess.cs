namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Low-level access to the local database.
    /// </summary>
    public interface IPatientBaseDataAccess
    {
        /// <summary>
        /// The connection string for communication with the local database.
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// Get the value of a database setting
        /// </summary>
        /// <param name="settingName">the setting name</param>
        /// <returns>the value of the specified setting</returns>
        object GetDatabaseSetting(string settingName);
    }
}
