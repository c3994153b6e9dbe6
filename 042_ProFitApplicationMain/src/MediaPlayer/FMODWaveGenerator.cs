/*
 * Produces waveform data for a sound file by opening the file through an FMOD sound wrapper and
 * asking the wrapped sound for its waveform; GetWfmData is the only IWaveFormGenerator member.
 */
using ProFit.Application.GlobalViews.Dialogs;
using ProFit.Framework.WaveForm;
using ProFit.Helpers.SoundEnvironments.FMOD;
using FMODWrapper;

namespace ProFit.Application.Main.MediaPlayer
{
    public class FMODWaveGenerator : IWaveFormGenerator
    {

        #region IWaveFormGenerator Members

        public WFMData GetWfmData(string soundFilePath)
        {
            FMODSoundWrapper fmodSoundWrapper = new FMODSoundWrapper(soundFilePath);
            FMODSound fmodSound = fmodSoundWrapper.Sound;
            return fmodSound.GetWaveformData(soundFilePath);
        }

        #endregion
    }
}
