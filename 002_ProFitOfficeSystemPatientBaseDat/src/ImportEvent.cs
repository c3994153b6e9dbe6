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

        ImportUsers,
        ImportClients,
        ImportDatabaseSettings,
        ImportClientsRecent,
        ImportFittingPreferences,
        ImportFittingActions,

        /// <summary>
        /// Raised last, when the database is optimized after import.
        /// </summary>
        OptimizingDatabase,

        // 015's ProHear import progress: reading the source's clients is their import, creating the
        // import's own database a step of its own; the ProHear data provider reads no hearing aids,
        // appointments, reminders or ProHear fields, so their steps are never raised.
        ReadingClient = ImportClients,
        CreateTargetDatabase = OptimizingDatabase + 1,
        ReadingClientHearingAids,
        ReadingClientAppointments,
        ReadingClientReminders,
        ReadingClientProHearFields,
    }
}
