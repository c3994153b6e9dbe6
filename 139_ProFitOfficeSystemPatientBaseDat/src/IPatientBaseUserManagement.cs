using System;
using System.Collections.Generic;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// This interface specifies the actions that can
    /// be performed with the Patient Base user database.
    /// </summary>
    public interface IPatientBaseUserManagement
    {
        /// <summary>
        /// Add a user to the patient base
        /// </summary>
        /// <param name="sessionToken">The login session token</param>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        /// <param name="firstName">First Name</param>
        /// <param name="lastName">Last Name</param>
        /// <param name="role">The role for this user.</param>
        /// <returns>The Id of the newly added user.</returns>
        IPatientBaseUser AddUser(Guid sessionToken, string username, string password, string firstName, string lastName, int role);

        /// <summary>
        /// Updates a user in the patient base
        /// </summary>
        /// <param name="sessionToken">The login session token</param>
        /// <param name="userId">the ID of the user to update</param>
        /// <param name="username">The new user name</param>
        /// <param name="firstName">New First Name</param>
        /// <param name="lastName">New Last Name</param>
        /// <param name="role">The new role for this user.</param>
        /// <param name="active">True if the user is active</param>
        /// <returns>The updated user</returns>
        IPatientBaseUser UpdateUser(Guid sessionToken, Guid userId, string username, string firstName, string lastName, int role, bool active);

        /// <summary>
        /// See if the username that the user wants to use is
        /// available.
        /// </summary>
        /// <returns>
        /// True if username is available,
        /// false if some other user is using this
        /// username
        /// </returns>
        bool IsUsernameAvailable(Guid sessionToken, string username);

        /// <summary>
        /// Get the list of users in the database.
        /// </summary>
        /// <param name="sessionToken">The session token for the admin user requesting the user list</param>
        /// <returns>The list of users in the database.</returns>
        List<IPatientBaseUser> GetUserList(Guid sessionToken);

        /// <summary>
        /// Version of GetUserList that does not use any sessions which
        /// are no longer used by the SPC.  
        /// </summary>
        /// <returns>The list of users in the database.</returns>
        List<IPatientBaseUser> TechSupportGetUserList();

        /// <summary>
        /// Get the user's data by id
        /// </summary>
        /// <param name="sessionToken">the session token for the user requesting the data</param>
        /// <param name="userId">the user whose data should be returned</param>
        /// <returns>The desired user's data</returns>
        IPatientBaseUser GetUserData(Guid sessionToken, Guid userId);

        /// <summary>
        /// Change the user's password by Id
        /// 
        /// This is used by the PatientBase UI when a user is changing their OWN password.
        /// </summary>
        /// <param name="sessionToken">the session token for the user requesting the change</param>
        /// <param name="userId">the user whose password to activate</param>
        /// <param name="oldPassword">The user's current password</param>
        /// <param name="newPassword">The desired new password</param>
        void UpdateUserPassword(Guid sessionToken, Guid userId, string oldPassword, string newPassword);

        /// <summary>
        /// Reset the user's password
        /// 
        /// This is used by the PatientBase SPC service to change the password of any user.
        /// </summary>
        /// <param name="sessionToken">the session token for the user requesting the change</param>
        /// <param name="userId">the user whose password to activate</param>
        /// <param name="newPassword">The desired new password</param>
        void ResetUserPassword(Guid sessionToken, Guid userId, string newPassword);

        /// <summary>
        /// Tech support override for changing the user's password
        /// 
        /// This is used by the PatientBase SPC service to change the password of any local user
        /// without a session.
        /// 
        /// It will not check the password for validity, or enforce the password update requirement.
        /// </summary>
        /// <param name="userId">the user whose password to activate</param>
        /// <param name="username">the user's username</param>
        /// <param name="newPassword">The desired new password</param>
        void TechSupportUpdateUserPassword(Guid userId, string username, string newPassword);

        /// <summary>
        /// Change the user's password.
        /// 
        /// This is used by PLH to change the password
        /// if the session token cannot be retrieved.
        /// </summary>
        /// <param name="username">the user whose password to activate</param>
        /// <param name="oldPassword">The user's current password</param>
        /// <param name="newPassword">The desired new password</param>
        void UpdateUserPasswordByUsername(string username, string oldPassword, string newPassword);

        /// <summary>
        /// Checks a password without changing it.
        /// </summary>
        bool IsPasswordValidForUser(Guid sessionToken, Guid userId, string password);

        /// <summary>
        /// Preferences are stored per user and module; SaveUserPreferences writes the same pair.
        /// </summary>
        IFittingPreference GetUserPreferences(Guid sessionToken, string moduleId);

        /// <summary>
        /// Create or update a user's preferences
        /// </summary>
        /// <param name="sessionToken">the login session token for the user</param>
        /// <param name="moduleId">id of the module that created the blob data</param>
        /// <param name="blobData">string of blob data, typically XML</param>
        void SaveUserPreferences(Guid sessionToken, string moduleId, string blobData);

        /// <summary>
        /// Mark the user as having signed the EULA.
        /// </summary>
        /// <param name="sessionToken">the session token for the user</param>
        /// <param name="userId">The database user's GUID if that is possessed.</param>
        void AcceptEulaForUser(Guid sessionToken, Guid userId);

        /// <summary>
        /// Inform that cloud dialog will be shown from another application that shares the same DB.
        /// </summary>
        /// <param name="show"></param>
        void SetShowCloudDialog(bool show);

        /// <summary>
        /// Requires no session, so it can be called before a user logs in.
        /// </summary>
        string GetMostRecentUsername();
    }
}
