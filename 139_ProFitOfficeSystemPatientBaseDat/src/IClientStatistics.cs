namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Client counts for the local database, as returned by GetClientStatistics.
    /// </summary>
    public interface IClientStatistics
    {

        int TotalClientsCount { get; set; }
        int TotalActiveClientsCount { get; set; }

        // Counts are specific to dispensers in Now.  If the client was added by a column (PH) other than the Name column, we consider it an import from PH
        int ActiveClientsImportedFromPh { get; set; }


    }
}
