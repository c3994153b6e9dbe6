/*
 * Read-only view of one local SQL Server instance: whether it can be reached, its data folder and
 * the databases it holds.
 */
using System.Collections.Generic;
namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
	public interface ILocalSqlServerMetadata
	{
		int Key { get; }

		string LocalSqlServerName { get; }

		string LocalSqlServerDataFolderLocation { get; }

		int LocalSqlServerDatabaseCompatabliltySetting { get; }

		bool CanConnectToThisLocalSqlServer { get; }
		int? ConnectionAttemptErrorCode { get; }
		int? ConnectionAttemptErrorCount { get; }
		bool? IsDefaultSqlServerInstance { get; }
		bool? IsPreUpgradedDefaultSqlServerInstance { get; }

		/// <summary>
		/// Keyed by string; each ILocalDatabaseMetadata entry also carries its own DatabaseName.
		/// </summary>
		IReadOnlyDictionary<string, ILocalDatabaseMetadata> LocalSqlServerDatabases { get; }

		void RefreshDatabaseList();

		ILocalDatabaseMetadata GetActiveDatabase();
	}
}
