namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// What the PatientBase start must do about the patient databases it finds.
    /// </summary>
    public enum StartupOperation
    {
        None = 0,
        Default,
        ConnectToProduction,
        ConnectedToClone,
        LocalDatabase,
        CloudDatabase,
        CreateDatabase,
        UpgradeRequired,
        NoDatabasesDetected,
        NewDatabaseFoundSelectionRequired,
        LegacyDatabaseFoundForUpgradeNewDatabaseRequired,
        ToManyActive,
        NoMatch,
        Unauthorized,
        AccountManagement,
    }
}
