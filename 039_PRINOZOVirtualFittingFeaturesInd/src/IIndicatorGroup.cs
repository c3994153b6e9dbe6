using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// The tone and speech levels of the indicators of one group, changed together; stored with the session and in
    /// undo states.
    /// </summary>
    public interface IIndicatorGroup : ISerializable
    {
        event EventHandler ToneLevelChanged;

        event EventHandler SpeechLevelChanged;

        event EventHandler CanChangeLevelsChanged;

        IndicatorGroupId IndicatorGroupId { get; }

        int ToneLevel { get; }

        bool CanIncrementToneLevel { get; }

        bool CanDecrementToneLevel { get; }

        bool CanResetToneLevel { get; }

        void IncrementToneLevel();

        void DecrementToneLevel();

        void ResetToneLevel();

        int SpeechLevel { get; }

        bool CanIncrementSpeechLevel { get; }

        bool CanDecrementSpeechLevel { get; }

        bool CanResetSpeechLevel { get; }

        void IncrementSpeechLevel();

        void DecrementSpeechLevel();

        void ResetSpeechLevel();
    }
}
