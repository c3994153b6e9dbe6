namespace ProFit.OfficeSystem.PatientBase.Data.Import
{
    /// <summary>
    /// Fetch events mark reading from the source, Import events mark writing to the target.
    /// </summary>
    public enum ImportEvent
    {
        FetchUsers,
        FetchClients,
        FetchDatabaseSettings,
        FetchClientsRecent,
        FetchFittingPreferences,
        FetchFittingActions,
        FetchDataList,
        ReadingClient,
        ReadingClientHearingAids,
        ReadingClientAppointments,
        ReadingClientReminders,
        ReadingClientProHearFields,
        CreateTargetDatabase,

        ImportUsers,
        ImportClients,
        ImportDatabaseSettings,
        ImportClientsRecent,
        ImportFittingPreferences,
        ImportFittingActions,

        /// <summary>
        /// Raised last, when the database is optimized after import.
        /// </summary>
        OptimizingDatabase
    }
}
