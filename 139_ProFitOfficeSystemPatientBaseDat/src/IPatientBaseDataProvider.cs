using System;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// This interface defines methods that either the remote or local Patient Base
    /// service should implement.
    /// </summary>
    public interface IPatientBaseDataProvider : IPatientBaseDataAccess, IPatientBaseUserManagement,
        IPatientBaseClientManagement
    {

        /// <summary>
        /// This function is intended to be a quick check to see if the
        /// PatientBase database is available.
        /// </summary>
        /// <returns>true if database is setup</returns>
        bool IsDatabaseAvailable();

        /// <summary>
        /// Login a user with an existing username and password.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns>
        /// ILoginData - wrapper for Session GUID and Role
        /// </returns>
        ILoginData Login(string username, string password);

        /// <summary>
        /// End the login session
        /// </summary>
        void Logout(Guid sessionToken);

        /// <summary>
        /// The last modified date for the database.
        /// Used to determine when a new version is released
        /// to encourage the dispenser to sync with cloud
        /// </summary>
        /// <returns>DateTime for the last time the database was modified</returns>
        DateTime? GetLastModifiedDateForDatabase();

        /// <summary>
        /// Return the value of the last sync operation.
        /// </summary>
        /// <returns>the status and statistics from the last sync</returns>
        ISyncResult GetLastSyncResult();

        /// <summary>
        /// This function sets the value in the local database that indicates whether or not this database
        /// has been uploaded to the cloud.
        /// </summary>
        /// <param name="enabled">True if database is up in the cloud.</param>
        void MarkDatabaseCloudEnabled(bool enabled);

        /// <summary>
        /// Check if the install key for this machine has been activated.  
        /// Not setup locally means that the install key is revoked, or unintalled.
        /// </summary>
        /// <returns>whether this machine is locally activated or not</returns>
        bool IsMachineAuthorized();

        /// <summary>
        /// The ID of the company on this cloud database
        /// </summary>
        Guid CompanyId { get; }

        /// <summary>
        /// The encryption key for this database (from the web admin service)
        /// </summary>
        String EncryptionKey { get; }

        /// <summary>
        /// Update the target audience and locale for when the user syncs up later.
        /// </summary>
        /// <param name="targetAudience">The target audience the user selected</param>
        /// <param name="locale">The locale the user selected</param>
        void UpdateTargetAudienceLocale(string targetAudience, string locale);
    }
}
