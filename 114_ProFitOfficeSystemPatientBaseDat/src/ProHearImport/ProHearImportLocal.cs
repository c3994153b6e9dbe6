/*
 * Imports ProHear data into a new, separate database beside the active one, which stays untouched
 * until commit. Import registers and creates a database named from the active one plus "_PH" and
 * prepares it. It then copies the active database's existing data into it with a PbDataProvider
 * engine and runs the shared ProHear import on top. CommitImport makes the new database active,
 * while CancelImport stops the engine, waits for Import to finish, then drops the new database and
 * removes its entry. A ManualResetEvent links Import and CancelImport across threads.
 */
using System;
using System.Globalization;
using System.Threading;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data.Import;
using ProFit.OfficeSystem.PatientBase.Data.Properties;
using Zenrovio.PatientBase.Sync.Service.gRPC;

namespace ProFit.OfficeSystem.PatientBase.Data.ProHearImport
{
	public class ProHearImportLocal : ProHearImporterBase
	{
		private IPatientBaseSqlServer _tempDb;
		private IPbDataProvider _pbProvider;
		private ManualResetEvent _cancelImportResetEvent;

		public override void Import()
		{
			var logger = BasicLogManager.GetLogger(typeof(ProHearImporterBase));
			logger.Debug(string.Format(CultureInfo.InvariantCulture, "PB ProHearImportLocal.Import(): DatabasePath = {0}, SourceDbConnectionString = {1}, UserId = {2}", DatabasePath, SourceDbConnectionString, UserId));

			// A new unsignaled event for each import. CancelImport blocks on it until Import's
			// finally block sets it.
			_cancelImportResetEvent = new ManualResetEvent(false);
			string databaseNameTemplate = string.Format(CultureInfo.InvariantCulture, "{0}_PH", PatientBaseConfigServiceClient.ActiveDatabaseName);
			// The returned name is the one used for the database entry, the created database, the
			// target connection string and later the commit or drop.
			string importDatabaseName = DataUtilities.GetAvailableDatabaseName(databaseNameTemplate);
			var dataProvider = new SqlPatientBaseDataProvider();
			PatientBaseConfigServiceClient.AddDatabaseEntry(importDatabaseName);
			_tempDb = new PatientBaseSqlServer(importDatabaseName);
			OnImportProgress(new ImportProgressEventArgs(ImportEvent.CreateTargetDatabase));
			_tempDb.CreateDatabase(importDatabaseName);
			// The new database is prepared with the company id and encryption key of the current
			// data provider.
			_tempDb.PrepareForImport(dataProvider.CompanyId, dataProvider.EncryptionKey);
			// The sync account's credentials point at the new database, with Encrypt=False
			// appended after the formatted string.
			TargetDbConnectionString = $"{string.Format(CultureInfo.InvariantCulture, PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName, importDatabaseName, PatientBaseConfigServiceClient.SyncAccountUsername, SyncAccountPassword)};Encrypt=False";

			_pbProvider = new PbDataProvider();
			// The copy step reads from the currently active database and writes into the new one.
			_pbProvider.ConnectionString = LocalSyncUserConnectionString;
			_pbProvider.ImportProgress += (object sender, ImportProgressEventArgs args) => OnImportProgress(args);
			IImportEngine prepareEngine = ImportEngine.Create(_pbProvider, TargetDbConnectionString);
			prepareEngine.ImportProgress += (object sender, ImportProgressEventArgs args) => OnImportProgress(args);
			try
			{
				// Existing data is copied first with Guid.Empty as the user. Only the ProHear step
				// that follows passes UserId.
				prepareEngine.RunImport(Guid.Empty);

				RunImport();
			}
			finally
			{
				// Set even if the import throws, so a later cancel does not wait forever.
				_cancelImportResetEvent.Set();
			}
		}

		public override void CommitImport()
		{
			var logger = BasicLogManager.GetLogger(typeof(ProHearImporterBase));
			logger.Debug("PB ProHearImportLocal.CommitImport()");

			// Switching the active database is the whole commit, and the metadata list is
			// refreshed afterwards so it reflects the change.
			PatientBaseConfigServiceClient.ActivateDatabase(_tempDb.DbName);
			LocalSqlServersMetadata.Instance.DefaultServer.RefreshDatabaseList();
		}

		public override void CancelImport()
		{
			var logger = BasicLogManager.GetLogger(typeof(ProHearImporterBase));
			logger.Debug("PB ProHearImportLocal.CancelImport()");

			base.CancelImport();
			// Waits until Import has returned or thrown, so the database is not dropped while an
			// engine is still writing to it.
			_cancelImportResetEvent.WaitOne();
			_tempDb.DropDatabase(_tempDb.DbName);
			PatientBaseConfigServiceClient.RemoveCreateStatusDatabaseEntry();
		}

		private string LocalSyncUserConnectionString => string.Format(CultureInfo.InvariantCulture, PatientBaseConfigServiceClient.BaseConnectionString, PatientBaseConfigServiceClient.SqlServerInstanceName, PatientBaseConfigServiceClient.ActiveDatabaseName, PatientBaseConfigServiceClient.SyncAccountUsername, SyncAccountPassword);

		/// <summary>
		/// Decrypted on each access with the resource key and used in both the target and the
		/// source connection strings.
		/// </summary>
		private string SyncAccountPassword
		{
			get
			{
				string key = Properties.Resources.EncryptionKey;
				byte[] bKey = Convert.FromBase64String(key);
				return PatientBaseSecurityServiceClient.DecryptFromBase64String(PatientBaseConfigServiceClient.SyncAccountPassword, bKey);
			}
		}
	}
}
