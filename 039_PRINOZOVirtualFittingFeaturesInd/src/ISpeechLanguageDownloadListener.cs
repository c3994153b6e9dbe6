namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// Told by the speech language loading when a language download starts and ends.
    /// </summary>
    public interface ISpeechLanguageDownloadListener
    {
        void OnSpeechLanguageDownloadStarted();

        void OnSpeechLanguageDownloadComplete(bool downloadSucceeded);
    }
}
