/*
 * Manages Patient Base user accounts: it checks passwords, hashes them and passes requests on to a
 * data provider, then turns the outcome into a UserManagerResult. Methods that take a session
 * token catch session timeouts and data exceptions, report them through
 * PatientBaseRoot.Instance.UIObserver, and return a failure value, an empty list or null instead
 * of throwing. The tech support methods, UpdateUserPasswordByUsername and
 * CheckUserCredentialsInCloud take no session token and let exceptions reach the caller. The one
 * exception is UpdateUserPasswordByUsername, which maps two error numbers to results. The provider
 * is fixed at construction and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Logging;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data;

namespace ProFit.OfficeSystem.PatientBase
{
	using Zenrovio.PatientBase.Sync.Service.gRPC;

	public class PatientBaseUserManager : IPatientBaseUserManager
	{
		#region Private Members
		private readonly IPatientBaseDataProvider _dataProvider;
		#endregion

		#region Class Constructors

		/// <summary>
		/// The parameterless constructor always uses a SqlPatientBaseDataProvider; the other
		/// overload accepts any provider.
		/// </summary>
		public PatientBaseUserManager()
			: this(new SqlPatientBaseDataProvider())
		{ }

		public PatientBaseUserManager(IPatientBaseDataProvider dataProvider)
		{
			_dataProvider = dataProvider;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a new user to the database
		/// </summary>
		/// <param name="sessionToken">A Guid that represents the session token.  Used for encryption purposes.</param>
		/// <param name="username">A string that represents the username of the new user</param>
		/// <param name="password">A string that represents the password of the new user</param>
		/// <param name="firstName">A string that represents the first name of the new user</param>
		/// <param name="lastName">A string that represents the last name of the new user</param>
		/// <param name="role">A PatientBaseRole object that represents the new user's role</param>
		/// <param name="newUser">Newly added Patient Base user on return</param>
		/// <returns><see cref="UserManagerResult"/> containing the results of the action taken.</returns>
		public UserManagerResult AddUser(Guid sessionToken, string username, string password,
			string firstName, string lastName, PatientBaseRole role, out IPatientBaseUser newUser)
		{
			// newUser stays null on every path except success, so callers must check the result
			// before using it.
			newUser = null;

			try
			{
				// The length check runs before the username lookup, so a short password returns
				// PasswordTooShort even when the name is also taken.
				if (!ValidatePassword(password))
				{
					return UserManagerResult.PasswordTooShort;
				}

				// Only the hash is passed to the provider; the plain password goes no further than
				// this method.
				var passwordHash = DataEncryptionService.HashPassword(password);

				if (!_dataProvider.IsUsernameAvailable(sessionToken, username))
				{
					return UserManagerResult.UsernameNotAvailable;
				}

				// The provider returns the stored user, which is passed back through the out
				// parameter.
				newUser = _dataProvider.AddUser(sessionToken, username, passwordHash, firstName, lastName, (short) role);
			}
			catch (PatientBaseSessionTimeoutException)
			{
				PatientBaseRoot.Instance.UIObserver.ShowSessionTimeOutMessage();
				return UserManagerResult.ErrorSavingInformation;
			}
			catch (PatientBaseDataException bde)
			{
				if (bde.Number == (int)PatientBaseDataExceptionNumber.DatabaseMarkedForDeletion)
				{
					PatientBaseRoot.Instance.UIObserver.ShowDeactivatedDatabaseMessage();
				}
				return UserManagerResult.ErrorSavingInformation;
			}

			return UserManagerResult.Success;
		}

		/// <summary>
		/// Updates an existing user in the system.  Rejects attempts to deactivate the last administrator
		/// in the system.
		/// </summary>
		/// <param name="sessionToken">A Guid that represents the session token.  Used for encryption purposes.</param>
		/// <param name="userId">A Guid that represents the userID of the associated user being updated</param>
		/// <param name="username">A string that represents the username of the user being updated</param>
		/// <param name="firstName">A string that represents the first name of the user being updated</param>
		/// <param name="lastName">A string that represents the last name of the user being updated</param>
		/// <param name="role">A PatientBaseRole object that represents the user's new role</param>
		/// <param name="active">A bool that represents the Active status of the user being updated</param>
		/// <param name="updatedUser"><see cref="IPatientBaseUser"/>Updated User on return.</param> 
		/// <returns><see cref="UserManagerResult"/> containing the results of the action taken.</returns>
		public UserManagerResult UpdateUser(Guid sessionToken, Guid userId, string username, string firstName, string lastName, PatientBaseRole role, bool active, out IPatientBaseUser updatedUser)
		{
			// updatedUser stays null for every rejected or failed update.
			updatedUser = null;

			try
			{
				var currentData = _dataProvider.GetUserData(sessionToken, userId);
				// The full user list is loaded to count users and administrators; no filter on
				// Active is applied, so inactive users are counted too.
				var users = _dataProvider.GetUserList(sessionToken);
				// Example: with three users of whom one has the Administrator role, adminUsers is
				// 1.
				var adminUsers = users.Where(u => u.Role == PatientBaseRole.Administrator).Count();

				// check to see if we're trying to deactivate the last user
				if (currentData.Active && !active)
				{
					// If this is the last active user in the system while setting the user to inactive reject the update
					if (users.Count <= 1)
					{
						// This is reached only when the list holds at most one entry, that is,
						// when the user being deactivated is the only user.
						return UserManagerResult.CouldNotDeactivateLastUser;
					}

					// If this is the last active Administrator reject the update
					if (currentData.Role == PatientBaseRole.Administrator&& adminUsers == 1)
					{
						// With two users where the target is the only Administrator, deactivation
						// stops here even though another user exists. Because these checks run
						// first, deactivating and demoting the sole Administrator at once returns
						// this result, not CouldNotDemoteLastAdministrator.
						return UserManagerResult.CouldNotRemoveAdministrator;
					}
				}

				// check to see if we're trying to change the role of the last Administrator
				if (currentData.Role == PatientBaseRole.Administrator && role != PatientBaseRole.Administrator
													&& adminUsers <= 1)
				{
					// data indicates the user is the only admin so reject the update
					return UserManagerResult.CouldNotDemoteLastAdministrator;
				}

				// only check for uniqueness if we're changing the username
				if (currentData.Username != username)
				{
					// The comparison is ordinal and case sensitive, so changing only the letter
					// case still asks the provider; an unchanged name skips the check, so the user
					// is not reported as clashing with itself.
					if (!_dataProvider.IsUsernameAvailable(sessionToken, username))
					{
						return UserManagerResult.UsernameNotAvailable;
					}
				}

				// The role enum is cast to short for the provider, in the same way as in AddUser.
				updatedUser = _dataProvider.UpdateUser(sessionToken, userId, username, firstName, lastName, (short)role, active);
			}
			catch (PatientBaseSessionTimeoutException)
			{
				PatientBaseRoot.Instance.UIObserver.ShowSessionTimeOutMessage();
				return UserManagerResult.ErrorSavingInformation;
			}
			catch (PatientBaseDataException bde)
			{
				if (bde.Number == (int)PatientBaseDataExceptionNumber.DatabaseMarkedForDeletion)
				{
					PatientBaseRoot.Instance.UIObserver.ShowDeactivatedDatabaseMessage();
				}
				return UserManagerResult.ErrorSavingInformation;
			}

			return UserManagerResult.Success;
		}

		/// <summary>
		/// Checks to see if a given username is already taken
		/// </summary>
		/// <param name="sessionToken">A Guid that represents the session token.  Used for encryption purposes.</param>
		/// <param name="username">A string that represents the username to check for</param>
		/// <returns>A bool that represents the username's availability</returns>
		public bool IsUsernameAvailable(Guid sessionToken, string username)
		{
			try
			{
				// On a handled error the method falls through and reports the name as unavailable,
				// so callers cannot tell an error from a taken name.
				return _dataProvider.IsUsernameAvailable(sessionToken, username);
			}
			catch (PatientBaseSessionTimeoutException)
			{
				PatientBaseRoot.Instance.UIObserver.ShowSessionTimeOutMessage();
			}
			catch (PatientBaseDataException bde)
			{
				if (bde.Number == (int)PatientBaseDataExceptionNumber.DatabaseMarkedForDeletion)
				{
					PatientBaseRoot.Instance.UIObserver.ShowDeactivatedDatabaseMessage();
				}
			}

			return false;
		}

		/// <summary>
		/// Retrieves a full list of users in the system.
		/// </summary>
		/// <param name="sessionToken">A Guid that represents the session token.  Used for decryption purposes.</param>
		/// <returns>A list of <see cref="IPatientBaseUser"/>that contains all users in the system</returns>
		public List<IPatientBaseUser> GetUserList(Guid sessionToken)
		{
			try
			{
				// On a handled error the method returns an empty list rather than null.
				return _dataProvider.GetUserList(sessionToken);
			}
			catch (PatientBaseSessionTimeoutException)
			{
				PatientBaseRoot.Instance.UIObserver.ShowSessionTimeOutMessage();
			}
			catch (PatientBaseDataException bde)
			{
				if (bde.Number == (int)PatientBaseDataExceptionNumber.DatabaseMarkedForDeletion)
				{
					PatientBaseRoot.Instance.UIObserver.ShowDeactivatedDatabaseMessage();
				}
			}

			return new List<IPatientBaseUser>();
		}

		public List<IPatientBaseUser> TechSupportGetUserList()
		{
			// There is no session token and no exception handling here, so provider errors reach
			// the caller directly.
			return _dataProvider.TechSupportGetUserList();
		}

		/// <summary>
		/// Retrieves the data for a single user in a PatientBaseUser object
		/// </summary>
		/// <param name="sessionToken">A Guid that represents the session token.  Used for decryption purposes.</param>
		/// <param name="userId">A Guid that represents the userID for the user data to be retrieved</param>
		/// <returns><see cref="IPatientBaseUser"/>that represents the data for the associated user</returns>
		public IPatientBaseUser GetUserData(Guid sessionToken, Guid userId)
		{
			try
			{
				return _dataProvider.GetUserData(sessionToken, userId);
			}
			catch (PatientBaseSessionTimeoutException)
			{
				PatientBaseRoot.Instance.UIObserver.ShowSessionTimeOutMessage();
			}
			catch (PatientBaseDataException bde)
			{
				if (bde.Number == (int)PatientBaseDataExceptionNumber.DatabaseMarkedForDeletion)
				{
					PatientBaseRoot.Instance.UIObserver.ShowDeactivatedDatabaseMessage();
				}
			}

			// otherwise we have no data, return null
			return null;
		}

		/// <summary>
		/// Updates a user password after verifying the current password.
		/// </summary>
		/// <param name="sessionToken">A Guid that represents the session token.  Used for encryption purposes.</param>
		/// <param name="userId">A Guid that represents the UserId of the associated user.</param>
		/// <param name="oldPassword">A string that represents the current user's password</param>
		/// <param name="newPassword">A string that represents the new password of the current user</param>
		/// <returns><see cref="UserManagerResult"/> containing the results of the action taken.</returns>
		public UserManagerResult UpdateUserPassword(Guid sessionToken, Guid userId, string oldPassword, string newPassword)
		{
			try
			{
				// The new password's length is checked before the old one is verified, so a short
				// new password returns PasswordTooShort even if the old password is wrong.
				if (!ValidatePassword(newPassword))
				{
					return UserManagerResult.PasswordTooShort;
				}
				var encryptedPassword = DataEncryptionService.HashPassword(oldPassword);
				var encryptedNewPassword = DataEncryptionService.HashPassword(newPassword);

				// The old password is verified by passing its hash to the provider; a mismatch
				// returns OldPasswordIncorrect and nothing is changed.
				if (!_dataProvider.IsPasswordValidForUser(sessionToken, userId, encryptedPassword))
				{
					return UserManagerResult.OldPasswordIncorrect;
				}

				// Both hashes are sent, so the provider receives the old hash again along with the
				// new one.
				_dataProvider.UpdateUserPassword(sessionToken, userId, encryptedPassword, encryptedNewPassword);
			}
			catch (PatientBaseSessionTimeoutException)
			{
				PatientBaseRoot.Instance.UIObserver.ShowSessionTimeOutMessage();
				return UserManagerResult.ErrorSavingInformation;
			}
			catch (PatientBaseDataException bde)
			{
				if (bde.Number == (int)PatientBaseDataExceptionNumber.DatabaseMarkedForDeletion)
				{
					PatientBaseRoot.Instance.UIObserver.ShowDeactivatedDatabaseMessage();
				}
				return UserManagerResult.ErrorSavingInformation;
			}

			return UserManagerResult.Success;
		}

		/// <summary>
		/// Updates the user password for a given username.  This update doesn't check for existing session and
		/// is used for automatic updates.
		/// </summary>
		/// <param name="username">A string that represents the username of the associated user.</param>
		/// <param name="oldPassword">A string that represents the user's current password</param>
		/// <param name="newPassword">A string that represents the user's new password</param>
		/// <returns><see cref="UserManagerResult"/> containing the results of the action taken.</returns>
		public UserManagerResult UpdateUserPasswordByUsername(string username, string oldPassword, string newPassword)
		{
			// The length check and hashing run before the try, so only the provider call is
			// covered by the error mapping below.
			if(!ValidatePassword(newPassword))
			{
				return UserManagerResult.PasswordTooShort;
			}

			var encryptedPassword = DataEncryptionService.HashPassword(oldPassword);
			var encryptedNewPassword = DataEncryptionService.HashPassword(newPassword);

			try
			{
				_dataProvider.UpdateUserPasswordByUsername(username, encryptedPassword, encryptedNewPassword);
			}
			catch (PatientBaseDataException bde)
			{
				// Only two error numbers become results; every other data exception is rethrown
				// with its original stack trace, and other exception types are not caught at all.
				switch (bde.Number)
				{
					case 65004:
						return UserManagerResult.OldPasswordIncorrect;
					case (int)PatientBaseDataExceptionNumber.DeactivatedUser:
						return UserManagerResult.UserAccountDeactivated;
					default:
						throw;
				}
			}

			return UserManagerResult.Success;
		}

		public UserManagerResult TechSupportUpdateUserPassword(Guid userId, string username, string newPassword)
		{
			if (!ValidatePassword(newPassword))
			{
				return UserManagerResult.PasswordTooShort;
			}

			// Unlike UpdateUserPassword, no old password is checked and no session token is
			// needed; exceptions from the provider are not caught.
			var encryptedNewPassword = DataEncryptionService.HashPassword(newPassword);

			_dataProvider.TechSupportUpdateUserPassword(userId, username, encryptedNewPassword);


			return UserManagerResult.Success;
		}

		/// <summary>
		/// Resets a user password to a new value.  Requires that the user account being reset
		/// is an active account.
		/// </summary>
		/// <param name="sessionToken">A Guid that represents the session token.  Used for encryption purposes.</param>
		/// <param name="userId">A Guid that represents the UserId of the associated user.</param>
		/// <param name="newPassword">A string that represents the user's new password</param>
		/// <returns><see cref="UserManagerResult"/> containing the results of the action taken.</returns>
		public UserManagerResult ResetUserPassword(Guid sessionToken, Guid userId,string newPassword)
		{
			try
			{
				if (!ValidatePassword(newPassword))
				{
					return UserManagerResult.PasswordTooShort;
				}

				// No old password is required here; the provider receives only the new hash for
				// the given user id.
				var encryptedNewPassword = DataEncryptionService.HashPassword(newPassword);

				_dataProvider.ResetUserPassword(sessionToken, userId, encryptedNewPassword);
			}
			catch (PatientBaseSessionTimeoutException)
			{
				PatientBaseRoot.Instance.UIObserver.ShowSessionTimeOutMessage();
				return UserManagerResult.ErrorSavingInformation;
			}
			catch (PatientBaseDataException bde)
			{
				if (bde.Number == (int)PatientBaseDataExceptionNumber.DatabaseMarkedForDeletion)
				{
					PatientBaseRoot.Instance.UIObserver.ShowDeactivatedDatabaseMessage();
				}
				return UserManagerResult.ErrorSavingInformation;
			}
			
			return UserManagerResult.Success;
		}

		/// <summary>
		/// Generates a random passphrase of the given length.
		/// </summary>
		/// <param name="passwordLength">An int that represents the length of the password</param>
		/// <returns>A string that represents the password</returns>
		public string GeneratePassword(int passwordLength)
		{
			// The length is passed through unchanged, and the generated value is not checked
			// against ValidatePassword here.
			return DataEncryptionService.SimpleRandomPassphraseGenerator(passwordLength);
		}
		
		
		public bool CheckUserCredentialsInCloud(string username, string password)
		{
			// A new sync service client is created on every call, and the provider's CompanyId
			// scopes the check. The password is sent as given rather than hashed, and exceptions
			// from the client are not caught.
			var client = new PatientBaseSyncServiceClient();
			return client.CheckUserCredentials(_dataProvider.CompanyId,username, password);
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Validates a password refactored out for unit testing purposes.
		/// </summary>
		/// <param name="password">A string that represents the password to be validated.</param>
		/// <returns>A bool that represents the result</returns>
		private bool ValidatePassword(string password)
		{
			// A password passes when it has at least 6 characters, so "abcde" fails and "abcdef"
			// passes. No other rule is applied, and the password must not be null because Length
			// is read directly.
			return password.Length >= 6;
		}

		#endregion
	}
}
