/*
 * Imports ProHear data straight into the active cloud-enabled database, with a backup taken first
 * as a fallback. Import pauses syncing, backs up the active database, points the target at it with
 * the sync account's credentials and runs the shared import from the base class. CommitImport
 * turns syncing back on and deletes the backup. CancelImport stops the engine, drops the database,
 * restores it from the backup and then turns syncing back on. Import must run first, because
 * commit and cancel both use the backup file name it stores.
 */
using System;
using System.Globalization;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data.Properties;
using Zenrovio.PatientBase.Sync.Service.gRPC;

namespace ProFit.OfficeSystem.PatientBase.Data.ProHearImport
{
	public class ProHearImportCloud : ProHearImporterBase
	{
		private IPatientBaseSqlServer _activeDatabaseInstance = new PatientBaseSqlServer();

		/// <summary>
		/// -1 means syncing was never suspended. RestoreSyncService acts only when this is above
		/// -1, so a sync interval that was already zero or less is left as it was.
		/// </summary>
		private int _currentSyncInterval = -1;
		private string _backupFileName;

		public override void Import()
		{
			var logger = BasicLogManager.GetLogger(typeof(ProHearImporterBase));
			logger.Debug(string.Format(CultureInfo.InvariantCulture, "PB ProHearImportCloud.Import(): DatabasePath = {0}, SourceDbConnectionString = {1}, UserId = {2}", DatabasePath, SourceDbConnectionString, UserId));

			// With no active database, nothing is backed up or imported.
			if (ActiveDatabase != null)
			{
				SuspendSyncService();

				// The returned file name is kept so that CancelImport can restore from it and both
				// commit and cancel can delete it.
				_backupFileName = _activeDatabaseInstance.DoBackup(ActiveDatabase.DatabaseName);
				TargetDbConnectionString = LocalSyncUserConnectionString;

				RunImport();
			}
		}

		public override void CommitImport()
		{
			var logger = BasicLogManager.GetLogger(typeof(ProHearImporterBase));
			logger.Debug("PB ProHearImportCloud.CommitImport()");

			RestoreSyncService();

			PatientBaseSqlServer.DeleteBackupFile(_backupFileName);
		}

		public override void CancelImport()
		{
			var logger = BasicLogManager.GetLogger(typeof(ProHearImporterBase));
			logger.Debug("PB ProHearImportCloud.CancelImport()");

			try
			{
				base.CancelImport();

				// The partly imported database is dropped and rebuilt from the Import backup. The
				// backup file is deleted only if the restore did not throw.
				_activeDatabaseInstance.DropDatabase(ActiveDatabase.DatabaseName);
				_activeDatabaseInstance.DoRestore(_backupFileName, ActiveDatabase.DatabaseName);

				PatientBaseSqlServer.DeleteBackupFile(_backupFileName);
			}
			finally
			{
				// In a finally block, so the saved sync interval comes back even when the drop or
				// restore fails.
				RestoreSyncService();
			}
		}

		private string LocalSyncUserConnectionString
		{
			get
			{
				// The stored sync password is decrypted with the resource key. It is then
				// formatted with the instance, active database and username into the connection
				// string used as the import target.
				byte[] key = Convert.FromBase64String(Properties.Resources.EncryptionKey);
				string syncPassword = PatientBaseSecurityServiceClient.DecryptFromBase64String(PatientBaseConfigServiceClient.SyncAccountPassword, key);
				return string.Format(CultureInfo.InvariantCulture, PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName, PatientBaseConfigServiceClient.ActiveDatabaseName, PatientBaseConfigServiceClient.SyncAccountUsername, syncPassword);
			}
		}

		/// <summary>
		/// Read again from the server metadata on every access, not cached.
		/// </summary>
		private ILocalDatabaseMetadata ActiveDatabase => LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();

		private void SuspendSyncService()
		{
			// Only a positive interval is saved and set to zero. The sync service settings are
			// reset so that the pause takes effect.
			if (PatientBaseConfigServiceClient.SyncInterval > 0)
			{
				_currentSyncInterval = PatientBaseConfigServiceClient.SyncInterval;
				PatientBaseConfigServiceClient.SyncInterval = 0;
				var client = new PatientBaseSyncServiceClient();
				client.ResetSyncSettings();
			}
		}

		private void RestoreSyncService()
		{
			if (_currentSyncInterval > -1)
			{
				PatientBaseConfigServiceClient.SyncInterval = _currentSyncInterval;
				var client = new PatientBaseSyncServiceClient();
				client.ResetSyncSettings();
			}
		}
	}
}
