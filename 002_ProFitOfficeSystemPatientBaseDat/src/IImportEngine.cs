/*
 * Defines what runs an import: it holds a data provider, a connection string and an error
 * collection, can be initialized, run for a user id and cancelled, and reports progress.
 */
using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    public interface IImportEngine
    {
        event EventHandler<ImportProgressEventArgs> ImportProgress;

        IDataProvider Provider { get; set;}

        string ConnectionString { get; set; }

        ImportErrors ImportErrors { get; set; }

        bool OptimizeDatabaseAfterImport { get; set; }

        void Initialize();

        void RunImport(Guid userId);

        void Cancel();
    }
}
