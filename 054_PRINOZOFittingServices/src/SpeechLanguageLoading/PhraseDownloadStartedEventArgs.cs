using System;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading
{
    /// <summary>
    ///     Specifies the arguments that are sent when the loading of a new phrase is started.
    /// </summary>
    public class PhraseDownloadStartedEventArgs : EventArgs
    {
        /// <summary>
        ///     Specifies the index of the preset whose phrase is loading.
        /// </summary>
        public int PresetIndex { get; }

        /// <summary>
        ///     Creates a new instance of the <see cref="PhraseDownloadStartedEventArgs" /> class.
        /// </summary>
        /// <param name="presetIndex">Specifies the index of the preset whose phrase is loading.</param>
        public PhraseDownloadStartedEventArgs(int presetIndex)
        {
            // The index is stored as given and is not range-checked. The loading service raises
            // this event with indexes from zero up to the indicator list count minus one.
            PresetIndex = presetIndex;
        }
    }
}
