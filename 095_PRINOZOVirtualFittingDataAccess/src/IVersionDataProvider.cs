namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Reads the version of the product database export.
    /// </summary>
    public interface IVersionDataProvider
    {
        /// <summary>
        /// Gets the code contract (major) version the database was exported with.
        /// </summary>
        int GetCodeContractVersion();
    }
}
