/*
 * Shared core for both import modes: it holds the source and target settings, runs the ProHear
 * import engine and relays progress events. Subclasses set TargetDbConnectionString in Import and
 * then call RunImport. RunImport builds an engine from the lazily created ProHear32DataProvider
 * and runs it with UserId. CancelImport and ErrorCount use the engine that RunImport creates, so
 * they depend on RunImport having been called. GetPreviewData reads the result back from the
 * target database.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Data.Import;
using Zenrovio.PatientBase.Sync.Service.gRPC;

namespace ProFit.OfficeSystem.PatientBase.Data.ProHearImport
{
    public abstract class ProHearImporterBase : IProHearImport, IImport
	{
		private IDataProvider _phDataProvider;
		private IImportEngine _phImport;


		public event EventHandler<ImportProgressEventArgs> ImportProgress;

		/// <summary>
		/// Created on first access with the SourceDbConnectionString set at that moment. Later
		/// changes to that property do not reach the cached provider. Its progress events are
		/// forwarded to this object's subscribers.
		/// </summary>
		protected IDataProvider ProHearDataProvider
		{
			get
			{
				if (_phDataProvider == null)
				{
					_phDataProvider = new ProHear32DataProvider();
					_phDataProvider.ConnectionString = SourceDbConnectionString;
					_phDataProvider.ImportProgress += (object sender, ImportProgressEventArgs args) => OnImportProgress(args);
				}

				return _phDataProvider;
			}
		}

		public string DatabasePath { get; set; }

		public string SourceDbConnectionString { get; set; }

		public string TargetDbConnectionString { get; protected set; }

		public Guid UserId { get; set; }

		public int ErrorCount => _phImport.ImportErrors.ErrorCount;

		/// <summary>
		/// Counts the provider's ClientList rather than rows written, so it reflects what was read
		/// from the source.
		/// </summary>
		public int ImportedClientCount => ProHearDataProvider.ClientList.Count;

		/// <summary>
		/// Returns true only if an ODBC connection to the source opens. Any exception gives false,
		/// and an open connection is closed before returning.
		/// </summary>
		public bool VerifyDatabase()
		{
			var logger = BasicLogManager.GetLogger(typeof(ProHearImporterBase));
			logger.Debug("PB ProHearImporterBase.VerifyDatabase()");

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

		public abstract void Import();

		public abstract void CommitImport();

		public virtual void CancelImport()
		{
			_phImport.Cancel();
		}

		public virtual ISearchResult GetPreviewData()
		{
			var logger = BasicLogManager.GetLogger(typeof(ProHearImporterBase));
			logger.Debug("PB ProHearImporterBase.GetPreviewData()");

			// Counts the target's clients first and passes that total to the search, with 1 and an
			// empty search string, to list the imported data.
			var dataProvider = new SqlPatientBaseDataProvider(TargetDbConnectionString);
			var stats = dataProvider.GetClientStatistics();
			return dataProvider.PerformPatientSearch(1, stats.TotalClientsCount, string.Empty);
		}

		protected void RunImport()
		{
			var logger = BasicLogManager.GetLogger(typeof(ProHearImporterBase));
			// The password is stripped from the target connection string before it is logged.
			logger.Debug(string.Format(CultureInfo.InvariantCulture, "PB ProHearImporterBase.RunImport(): DatabasePath = {0}, SourceDbConnectionString = {1}, TargetDbConnectionString = {2}, UserId = {3}", DatabasePath, SourceDbConnectionString, PatientBaseConfigServiceClient.StripPasswordFromConnectionString(TargetDbConnectionString), UserId));

			_phImport = ImportEngine.Create(ProHearDataProvider, TargetDbConnectionString);
			// Engine events are chained through OnImportProgress, so subscribers of this object
			// also receive them.
			_phImport.ImportProgress += (object sender, ImportProgressEventArgs args) => OnImportProgress(args);
			_phImport.RunImport(UserId);
		}

		protected virtual void OnImportProgress(ImportProgressEventArgs e)
		{
			EventHandler<ImportProgressEventArgs> handler = ImportProgress;
			handler?.Invoke(this, e);
		}
	}
}
