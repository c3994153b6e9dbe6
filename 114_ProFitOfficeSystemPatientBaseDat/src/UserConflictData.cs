/*
 * User record extended with conflict details, tied to the company given to the constructor.
 * RemoveAdmin is true for exactly two conflict types. Setting NewUsername throws ArgumentException
 * for null or empty names and for names the sync service reports as unavailable for that company.
 * The old value stays in place when a name is rejected.
 */
using System;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.PatientBase.Sync.Service.gRPC;

namespace ProFit.OfficeSystem.PatientBase.Data
{
	public class UserConflictData : UserData, IUserConflictData
	{
		private readonly Guid _companyId;
		/// <summary>
		/// Starts as an empty string, a value the setter itself would reject, until a valid name is
		/// assigned.
		/// </summary>
		private string _newUsername = string.Empty;

		public UserConflictData(Guid companyId)
		{
			_companyId = companyId;
		}

		public Guid RemoteId { get; set; }

		public ConflictType ConflictType { get; set; }

		public UserSource UserSource { get; set; }

		public bool RemoveAdmin => ConflictType == ConflictType.AdminMustBeResolvedByAnotherAdmin
		                           || ConflictType == ConflictType.SaaSAdminsCannotLogIn;

		public string NewUsername
		{
			get => _newUsername;
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentException("The username cannot be an empty string.");
				}

				if (!IsUsernameAvailable(value))
				{
					throw new ArgumentException($"The username {value} is not available.");
				}

				_newUsername = value;
			}
		}

		public bool IsUsernameAvailable(string username)
		{
			// A new sync service client is created for every check, including each NewUsername
			// assignment.
			var syncServiceClient = new PatientBaseSyncServiceClient();
			return syncServiceClient.IsUsernameAvailable(_companyId, username);
		}
	}
}
