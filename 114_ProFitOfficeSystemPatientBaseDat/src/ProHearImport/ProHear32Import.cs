using System;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data.Import;
using Zenrovio.PatientBase.Sync.Service.gRPC;

namespace ProFit.OfficeSystem.PatientBase.Data.ProHearImport
{
	/// <summary>
	/// Entry point for a ProHear import: picks a cloud or local importer from the active database
	/// and forwards every step and progress event to it.
	/// </summary>
	public class ProHear32Import : IImport
	{
		/// <summary>
		/// Base connection string with a placeholder for the path to the ProHear database file (.DBF).
		/// </summary>
		const string BaseConnectionString = @"Driver={{Microsoft Visual FoxPro Driver}};SourceType=DBF;SourceDB={0}";

		private IProHearImport _proHearImporter;

		public event EventHandler<ImportProgressEventArgs> ImportProgress;

		/// <summary>
		/// Initializes a new instance of the ProHear32Import class.
		/// </summary>
		/// <param name="databasePath">The path to the ProHear database file (.DBF)</param>
		/// <param name="userId">The ID of the user to attribute the import to</param>
		public ProHear32Import(string databasePath, Guid userId)
		{
			DatabasePath = databasePath;
			// Fills the database path into the FoxPro ODBC template; the doubled braces stay as
			// literal braces in the driver name.
			SourceDbConnectionString = string.Format(CultureInfo.InvariantCulture, BaseConnectionString, DatabasePath);
			UserId = userId;
		}

		/// <summary>
		/// The path to the ProHear database file (.DBF)
		/// </summary>
		public string DatabasePath { get; set; }

		/// <summary>
		/// The connection string for the source database
		/// </summary>
		public string SourceDbConnectionString { get; set; }

		/// <summary>
		/// The connection string for the target database
		/// </summary>
		public string TargetDbConnectionString => _proHearImporter.TargetDbConnectionString;

		/// <summary>
		/// The ID for the user performing the import
		/// </summary>
		public Guid UserId { get; set; }

		/// <summary>
		/// The number of errors encountered during processing the data
		/// </summary>
		public int ErrorCount => _proHearImporter.ErrorCount;

		/// <summary>
		/// The number of clients successfully imported from the data provider.
		/// </summary>
		public int ImportedClientCount => _proHearImporter.ImportedClientCount;

		/// <summary>
		/// Reports only whether an ODBC connection can be opened; the reason for a failure is
		/// swallowed.
		/// </summary>
		public bool VerifyDatabase()
		{
			using (var connection = new OdbcConnection(SourceDbConnectionString))
			{
				try
				{
					connection.Open();
					return true;
				}
				catch
				{
					return false;
				}
				finally
				{
					if (connection.State == ConnectionState.Open)
					{
						connection.Close();
					}
				}
			}
		}

		public void Import()
		{
			var logger = BasicLogManager.GetLogger(typeof(SqlDatabaseManager));
			logger.Debug("PB SqlProHear32Import.Import()");
			try
			{
				
				// The choice is made per Import call, so switching the active database between
				// imports changes the strategy.
				if (IsActiveDatabaseCloudConnected())
				{
				   _proHearImporter = new ProHearImportCloud();
				}
				else
				{
				    _proHearImporter = new ProHearImportLocal();
				}

				_proHearImporter.DatabasePath = DatabasePath;
				_proHearImporter.SourceDbConnectionString = string.Format(CultureInfo.InvariantCulture, BaseConnectionString, DatabasePath);
				_proHearImporter.UserId = UserId;
				// Re-raises the importer's progress with this object as sender.
				_proHearImporter.ImportProgress += (object sender, ImportProgressEventArgs args) => OnImportProgress(args);

				_proHearImporter.Import();
			}
			catch (Exception e)
			{
				logger.Error(string.Format(CultureInfo.InvariantCulture, "PB SqlProHear32Import.Import(): Error: {0}", e.Message), e);
				
				// A failed import can leave a database entry marked as being created; the first
				// such entry is removed before the error is passed on.
				LocalSqlServersMetadata.Instance.DefaultServer.RefreshDatabaseList();
				var serverMetadata = LocalSqlServersMetadata.Instance.DefaultServer.LocalSqlServerDatabases.Values.FirstOrDefault(item => item.DatabaseStatus == Zenrovio.PatientBase.Sync.Service.Interface.DbStatus.Creating);
				if (serverMetadata != null)
				{
					// The data folder's last path segment is used as the server identifier for the
					// entry removal.
					PatientBaseConfigServiceClient.RemoveDatabaseEntry(serverMetadata.DatabaseName, LocalSqlServersMetadata.Instance.DefaultServer.LocalSqlServerDataFolderLocation.Split('\\').Last());
				}

				throw;
			}
		}

		/// <summary>
		/// Errors are logged and rethrown, so the caller learns that the commit did not happen.
		/// </summary>
		public void CommitImport()
		{
			var logger = BasicLogManager.GetLogger(typeof(SqlDatabaseManager));
			logger.Debug("PB SqlProHear32Import.CommitImport()");
			try
			{
				_proHearImporter.CommitImport();
			}
			catch (Exception e)
			{
				logger.Error(string.Format(CultureInfo.InvariantCulture, "PB SqlProHear32Import.CommitImport(): Error: {0}", e.Message), e);
				throw;
			}
		}

		/// <summary>
		/// Unlike the other steps, errors here are only logged, so a failed cancel reaches the
		/// caller as success.
		/// </summary>
		public void CancelImport()
		{
			var logger = BasicLogManager.GetLogger(typeof(SqlDatabaseManager));
			logger.Debug("PB SqlProHear32Import.CancelImport()");
			try
			{
				_proHearImporter.CancelImport();
			}
			catch (Exception e)
			{
				logger.Error(string.Format(CultureInfo.InvariantCulture, "PB SqlProHear32Import.CancelImport(): Error: {0}", e.Message), e);
			}
		}

		public ISearchResult GetPreviewData()
		{
			var logger = BasicLogManager.GetLogger(typeof(SqlDatabaseManager));
			logger.Debug("PB SqlProHear32Import.GetPreviewData()");
			try
			{
				return _proHearImporter.GetPreviewData();
			}
			catch (Exception e)
			{
				logger.Error(string.Format(CultureInfo.InvariantCulture, "PB SqlProHear32Import.GetPreviewData(): Error: {0}", e.Message), e);
				throw;
			}
		}

		protected virtual void OnImportProgress(ImportProgressEventArgs e)
		{
			EventHandler<ImportProgressEventArgs> handler = ImportProgress;
			handler?.Invoke(this, e);
		}

		/// <summary>
		/// A null cloud flag counts as a local database.
		/// </summary>
		private bool IsActiveDatabaseCloudConnected()
		{
			var local = LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();
			if (local.IsCloudEnabled != null)
			{
				return (bool) local.IsCloudEnabled;
			}

			return false;
		}
	}
}
