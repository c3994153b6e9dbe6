using System;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading
{
    /// <summary>
    ///     Specifies the arguments that are sent when the loading of a phrase is completed.
    /// </summary>
    public class PhraseDownloadCompleteEventArgs : EventArgs
    {
        /// <summary>
        ///     Specifies the index of the preset whose phrase just finished loading.
        /// </summary>
        public int PresetIndex { get; }

        /// <summary>
        ///     Specifies whether the loading of the associated phrase succeeded.
        /// </summary>
        public bool DownloadSucceeded { get; }

        /// <summary>
        ///     Creates a new instance of the <see cref="PhraseDownloadCompleteEventArgs" /> class.
        /// </summary>
        /// <param name="presetIndex">Specifies the index of the preset whose phrase just finished loading.</param>
        /// <param name="succeeded">Specifies whether the loading of the associated phrase succeeded.</param>
        public PhraseDownloadCompleteEventArgs(int presetIndex, bool succeeded)
        {
            // The index matches the one sent in the started event for the same download, so
            // listeners can pair the two events.
            PresetIndex = presetIndex;
            // False means the download threw and the error was logged. The exception itself is not
            // passed to listeners.
            DownloadSucceeded = succeeded;
        }
    }
}
