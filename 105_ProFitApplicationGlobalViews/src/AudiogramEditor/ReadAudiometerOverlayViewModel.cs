using System;

namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    /// <summary>
    /// The overlay shown while an audiometer is read (written from the editor's use of it):
    /// ReadAudiometer reads once and runs the success action when the reader gave pure-tone or
    /// speech data, else the failed action; Cancel runs the cancel action.
    /// </summary>
    public class ReadAudiometerOverlayViewModel : AudiogramOverlayViewModel
    {
        private readonly IAudiometerReader _reader;
        private readonly Action _successAction;
        private readonly Action _failedAction;

        public ReadAudiometerOverlayViewModel(IAudiometerReader reader, Action successAction, Action cancelAction, Action failedAction)
            : base(successAction, cancelAction)
        {
            _reader = reader;
            _successAction = successAction;
            _failedAction = failedAction;
        }

        public ReadAudiometerStatus ReadAudiometer()
        {
            using (_reader)
            {
                _reader.Read();
            }

            if (_reader.IsPureToneDataValid || _reader.IsSpeechDataValid)
            {
                _successAction();
                return ReadAudiometerStatus.Success;
            }

            _failedAction();
            return ReadAudiometerStatus.Failed;
        }
    }
}
