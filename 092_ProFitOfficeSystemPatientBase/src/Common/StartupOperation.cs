namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// What the PatientBase start must do about the patient databases it finds.
    /// </summary>
    public enum StartupOperation
    {
        None = 0,
        Default = 1,
        LocalDatabase = 4,
        CloudDatabase = 5,
        CreateDatabase = 6,
        UpgradeRequired = 7,
        ToManyActive = 11,
        NoMatch = 12,
        Unauthorized = 13,

        // The start's names (092's branches, 037's login) of the operations 114's GetStartOperation
        // gives: no current SQL Server instance, several inactive databases to choose from, a
        // database of an earlier instance to upgrade, a cloud clone this machine is no longer
        // authorized for, and a new database to create with its first (administrator) account.
        NoDatabasesDetected = CloudDatabase,
        NewDatabaseFoundSelectionRequired = ToManyActive,
        LegacyDatabaseFoundForUpgradeNewDatabaseRequired = UpgradeRequired,
        ConnectedToClone = Unauthorized,
        ConnectToProduction = CreateDatabase,
        AccountManagement = CreateDatabase,
    }
}
