using System;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Manages which local database is created and selected at startup.
    /// </summary>
    public interface ISqlDatabaseManager
    {
        /// <summary>
        /// Create the patient base database
        /// </summary>
        /// <returns></returns>
        void CreateDatabase(String adminUsername, String adminPassword, string adminFirstName,
            string adminLastName);

        /// <summary>
        /// Only registers a database by name; unlike CreateDatabase, it takes no admin user.
        /// </summary>
        void AddDatabase(String databaseName);

        void UseDatabase(string dbName);

        /// <summary>
        /// Check to see what action is required at startup
        /// </summary>
        /// <returns></returns>
        StartupOperation GetStartOperation();

        /// <summary>
        /// Removes all databases from SQL server as is desired when leaving PLH merged to restore additional dispensers to independance.
        /// Does not remove other databases that use PLH's database stroage location folder
        /// </summary>
        void RemoveAllDatabases();

        /// <summary>
        /// These are only meaningful after GetStartOperation; null means nothing is known yet.
        /// </summary>
        ILocalDatabaseMetadata DatabaseToUpgradeAtStart { get; }

        bool? MultipleInactiveDatabasesToUpgradeAtStart { get; }
    }
}
