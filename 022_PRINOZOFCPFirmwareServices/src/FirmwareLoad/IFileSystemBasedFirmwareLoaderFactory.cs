namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    /// <summary>
    /// A loader factory whose images come from a root folder on disk.
    /// </summary>
    public interface IFileSystemBasedFirmwareLoaderFactory : IFirmwareLoaderFactory
    {
        /// <summary>
        /// Valid if null or empty and folder exists.
        /// </summary>
        string FirmwareImageRootDirectory { get; }
        /// <summary>
        /// Validates root firmware directory.
        /// </summary>
        bool TrySetFirmwareImageRootDirectory(string rootFirmwareDirectoryPath);
    }
}
