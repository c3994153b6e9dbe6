using System;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    /// <summary>
    /// Public Interface. Link the GUI to the data operations for import.
    /// </summary>
    public interface IImport
    {
        /// <summary>
        /// Progress is reported to the GUI through this event while import runs.
        /// </summary>
        event EventHandler<ImportProgressEventArgs> ImportProgress;

        // This will manually be set by the GUI during configuration 
        string SourceDbConnectionString { get; set; }

        // This must be retrieved through the factory.
        string TargetDbConnectionString { get; }

        // GUID for the user that is signed onto the import module
        Guid UserId { get; set; }

        // Error count during import
        int ErrorCount { get; }

        // Number of clients imported
        int ImportedClientCount { get; }

        // Determines if the source and target database are suitable for import
        // This will be idempotent as the database infrastructure must not change for
        // the lifetime of the dll.
        bool VerifyDatabase();

        // process the import - first step of import process
        // note that if errors occur, we won't commit...
        void Import();

        /// <summary>
        /// Applies the results of Import; nothing is committed if errors occurred.
        /// </summary>
        void CommitImport();

        /// <summary>
        /// Abandons the pending import so nothing is committed.
        /// </summary>
        void CancelImport();

        /// <summary>
        /// Gives the GUI a search result to show before the import is committed.
        /// </summary>
        ISearchResult GetPreviewData();

    }
}
