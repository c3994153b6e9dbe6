using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// Definition of the indicators of one hearing aid: the sounds it makes for its events, their speech language,
    /// the volume control scheme and the LED.
    /// </summary>
    public interface IIndicatorsFeature : IHasFeaturePresets<IIndicatorsFeaturePreset>, IFeature
    {
        event EventHandler SpeechLanguageDownloadStarted;

        event EventHandler<LanguageDownloadCompleteEventArgs> SpeechLanguageDownloadComplete;

        /// <summary>
        /// The indicators of the whole hearing aid by event.
        /// </summary>
        IReadOnlyDictionary<IndicatorEvent, IIndicator> Indicators { get; }

        /// <summary>
        /// The indicators of the hearing aid and of all its presets.
        /// </summary>
        IEnumerable<IIndicator> AllIndicators { get; }

        IAdjustment<IndicatorSpeechLanguage> SpeechLanguageAdjustment { get; }

        IAdjustment<IndicatorVolumeControlScheme> VolumeControlSchemeAdjustment { get; }

        IAdjustment<bool> AutomaticLevelChangeEnabledAdjustment { get; }

        IAdjustment<bool> IsLedEnabled { get; }

        /// <summary>
        /// The level groups of the indicators; the views and the undo serializer (the global group) read them.
        /// </summary>
        Dictionary<IndicatorGroupId, IIndicatorGroup> IndicatorGroups { get; }

        bool SupportsInputReferredSpeechIndicators { get; }

        IIndicator GetTransmitterIndicator(IndicatorEvent indicator);

        IndicatorDefaultLevels GetDefaultLevels(IIndicator indicator);

        IReadOnlyList<IndicatorVoicePhraseData> GetIndicatorVoicePhrases();

        void RestoreDisabledIndicatorVoicePhrases(IReadOnlyList<IndicatorVoicePhraseData> voicePhrases);
    }
}
