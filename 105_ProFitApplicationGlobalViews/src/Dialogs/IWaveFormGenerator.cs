/*
 * Builds waveform data for the sound file at a given path.
 */
using ProFit.Framework.WaveForm;


namespace ProFit.Application.GlobalViews.Dialogs
{
    public interface IWaveFormGenerator
    {
        WFMData GetWfmData(string soundFilePath);
    }
}
