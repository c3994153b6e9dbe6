/*
 * Keeps one microphone sensitivity spectrum and tells subscribers when it is replaced by a value
 * that differs under Spectrum's == operator.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    /// <summary>
    /// Holds the microphone sensitivity and raises ModelChanged whenever a different value is
    /// assigned.
    /// </summary>
    public class ModelInputMicrophoneData : IModelInputMicrophoneData, IModelChangeNotifier
    {
        private Spectrum _microphoneSensitivity;

        public ModelInputMicrophoneData(Spectrum initialMicrophoneSensitivity)
        {
            _microphoneSensitivity = initialMicrophoneSensitivity;
        }

        public Spectrum MicrophoneSensitivity
        {
            get => _microphoneSensitivity;
            set
            {
                // Assigning an equal value raises nothing. The field is updated before the event,
                // so handlers read the new value.
                if (_microphoneSensitivity == value)
                    return;
                _microphoneSensitivity = value;
                ModelChanged?.Invoke(this, new ModelChangedEventArgs());
            }
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
