namespace ProFit.OfficeSystem.PatientBase.Data.ProHearImport
{
    using ProFit.OfficeSystem.PatientBase.Data.Import;

    /// <summary>
    /// An import of a ProHear database into PatientBase, locally or into the cloud database.
    /// </summary>
    public interface IProHearImport : IImport
    {
        /// <summary>
        /// The path of the ProHear database to import.
        /// </summary>
        string DatabasePath { get; set; }
    }
}
