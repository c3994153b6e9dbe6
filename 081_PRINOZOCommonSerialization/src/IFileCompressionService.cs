namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// Creates and extracts zip archives.
    /// </summary>
    public interface IFileCompressionService
    {
        void CompressDirectoryTo(string sourceDirectoryName, string destinationArchiveFileName, bool includeBaseDirectory);

        void ExtractToDirectory(string source, string destination);
    }
}
