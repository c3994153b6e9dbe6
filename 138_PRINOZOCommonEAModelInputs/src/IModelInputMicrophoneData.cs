using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// The microphone's sensitivity, in dB re 1 V/Pa, on the model's input grid.
    /// </summary>
    public interface IModelInputMicrophoneData : IModelChangeNotifier
    {
        Spectrum MicrophoneSensitivity { get; }
    }
}
