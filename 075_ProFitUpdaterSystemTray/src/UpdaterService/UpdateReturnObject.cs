namespace ProFitUpdater.SystemTray.UpdaterService
{
    /// <summary>
    /// The answer of the updater Web API to a check for updates; Update is null when there is none.
    /// </summary>
    public class UpdateReturnObject
    {
        public Update Update { get; set; }
    }
}
