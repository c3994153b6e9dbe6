namespace ProFitUpdater.SystemTray.UpdaterService
{
    /// <summary>
    /// One file of an update: where it is downloaded from and how many bytes it has.
    /// </summary>
    public class UpdateFile
    {
        public string Url { get; set; }

        public long Size { get; set; }
    }
}
