/*
 * Recomputes which phrases an indicator's phrase adjustment offers, and optionally which one it
 * selects, from the current environment, the speech language and an optional per-preset phrase
 * name value. Apply picks a default phrase. For telephone-related environments it enables
 * non-excluded telephone phrases; otherwise it enables phrases that pass PhraseIsEnabled, always
 * keeping the default enabled. It then may move the position to the default and disables the
 * adjustment when there is no speech language or the environment is a disabled one. A reentry flag
 * blocks nested calls, and SettingDefaultPosition reports the setDefaultPosition argument while a
 * call runs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.Extensions.System;

using PRINOZO.VirtualFitting.ComponentFramework.Data;

using PRINOZO.VirtualFitting.DataAccess;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
#endregion

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class UpdatePhraseByEnvironmentRule
    {
        // Fields
        #region Private Fields

        private readonly int _presetIndex;
        private readonly IIndicatorSpeechLanguageDataProvider _voiceLanguageDataProvider;
        private readonly IIndicator _indicator;
        private readonly IReadOnlyAdjustment<EnvironmentName> _environmentAdjustment;
        private readonly IReadOnlyAdjustment<IndicatorSpeechLanguage> _speechLanguageAdjustment;
        /// <summary>
        /// Keyed by preset index; may be null, and every use goes through a null-conditional
        /// access.
        /// </summary>
        private readonly Dictionary<int, IParameterValueProvider<string>> _phraseNamePvps;
        /// <summary>
        /// Set while Apply runs so that a nested call returns at once instead of recomputing the
        /// same adjustment.
        /// </summary>
        private bool _inProgress = false;
        private bool _isPiccolo;
        #endregion
        // Constructors
        #region Public Constructors

        public UpdatePhraseByEnvironmentRule(int presetIndex, IIndicatorSpeechLanguageDataProvider voiceLanguageDataProvider, IIndicator indicator, IReadOnlyAdjustment<EnvironmentName> environmentAdjustment, IReadOnlyAdjustment<IndicatorSpeechLanguage> speechLanguageAdjustment, Dictionary<int, IParameterValueProvider<string>> phraseNamePvps, bool isPiccolo)
        {
            _presetIndex = presetIndex;
            _voiceLanguageDataProvider = voiceLanguageDataProvider.ThrowIfNull("voiceLanguageDataProvider");
            _indicator = indicator.ThrowIfNull("indicator");
            _environmentAdjustment = environmentAdjustment.ThrowIfNull("environmentAdjustment");
            _speechLanguageAdjustment = speechLanguageAdjustment.ThrowIfNull("speechLanguageAdjustment");
            _phraseNamePvps = phraseNamePvps;
            _isPiccolo = isPiccolo;
        }
        #endregion
        // Properties
        #region Public Properties

        public IReadOnlyAdjustment<EnvironmentName> OtherSideEnvironmentAdjustment { private get; set; }

        #endregion
        // Methods
        #region Public Methods

        public void Apply(bool setDefaultPosition, bool isEnvironmentChangedFromATelephoneRelatedEnvironment)
        {
            // A nested call also leaves SettingDefaultPosition unchanged.
            if (_inProgress)
                return;
       
            // Captures the argument before it may be cleared further down, so the property keeps
            // the caller's value for the whole call.
            SettingDefaultPosition = setDefaultPosition;
            _inProgress = true;
            try
            {
                EnvironmentName environment = _environmentAdjustment.Position;

                IAdjustment<IndicatorPhrase> phrase = _indicator.IndicatorPhrase;
                // The adjustment is enabled first; the last step may disable it again.
                phrase.Enabled = true;

                // For a disabled environment the default is the current position, so the later
                // assignment leaves the selection unchanged.
                IndicatorPhrase defaultPhrase = environment.IsDisabledEnvironment ? phrase.Position : _voiceLanguageDataProvider.GetDefaultPhraseForEnvironment(environment, _isPiccolo, _presetIndex);
                var excludedPhrases = _voiceLanguageDataProvider.GetExcludedPhrasesForLanguage(_speechLanguageAdjustment.Position);
                // Example: this side is Normal, TelecoilLoop is not an enabled environment here,
                // and the other side is in TelecoilLoop; the default becomes Loop. When
                // OtherSideEnvironmentAdjustment was never set, only a current Loop phrase can
                // pick Loop.
                if (environment == EnvironmentName.Normal && !_environmentAdjustment.GetEnabledPositions().Contains(EnvironmentName.TelecoilLoop))
                {
                    if (OtherSideEnvironmentAdjustment?.Position == EnvironmentName.TelecoilLoop || phrase.Position == IndicatorPhrase.Loop)
                    {
                        defaultPhrase = IndicatorPhrase.Loop;
                    }
                }

                if (environment.IsTelephoneRelatedEnvironment)
                {
                    // && binds tighter than ||, so the default phrase stays enabled even if the
                    // language excludes it.
                    SetEnabledPositions(phrase, defaultPhrase, x => x.IsTelephone && !excludedPhrases.Contains(x) || x == defaultPhrase);

                    // Coming from another telephone-related environment, a current phrase that is
                    // still enabled is kept rather than replaced by the default.
                    if (isEnvironmentChangedFromATelephoneRelatedEnvironment && phrase.GetEnabledPositions().Contains(phrase.Position))
                    {
                        setDefaultPosition = false;
                    }
                }
                else
                {
                    IParameterValueProvider<string> pvp = null;
                    // pvp stays null when the dictionary is null or has no entry for this preset.
                    _phraseNamePvps?.TryGetValue(_presetIndex, out pvp);

                    // The stored phrase name is considered only when the current phrase would not
                    // be allowed. It is used only if it passes PhraseIsEnabled and exists in the
                    // position map.
                    if (pvp != null && !PhraseIsEnabled(phrase.Position) && !environment.IsDisabledEnvironment)
                    {
                        IndicatorPhrase speechPhrase = new IndicatorPhrase(pvp.ParameterValue);
                        if (PhraseIsEnabled(speechPhrase) && phrase.PositionMap.ContainsPosition(speechPhrase))
                        {
                            defaultPhrase = speechPhrase;
                        }
                    }

                    SetEnabledPositions(phrase, defaultPhrase, x => PhraseIsEnabled(x) && !excludedPhrases.Contains(x) || x == defaultPhrase);
                }

                if (setDefaultPosition)
                    phrase.Position = defaultPhrase;

                // Disabling comes after all position changes, so the enabled positions and
                // selection are still updated.
                if (_speechLanguageAdjustment.Position == IndicatorSpeechLanguage.None || environment.IsDisabledEnvironment)
                    phrase.Enabled = false;
            }
            finally
            {
                // Reset in finally so that an exception does not leave later calls blocked.
                _inProgress = false;
                SettingDefaultPosition = false;
            }
        }

        /// <summary>
        /// True only inside an Apply call made with setDefaultPosition true.
        /// </summary>
        public bool SettingDefaultPosition { get; private set; }

        #endregion

        // Methods
        #region Private Methods

        private static void SetEnabledPositions(IAdjustment<IndicatorPhrase> phraseAdjustment, IndicatorPhrase defaultPhrase, Func<IndicatorPhrase, bool> isEnabled)
        {
            // Walks every position in order and sets its Enabled from the filter. If the current
            // position is about to be disabled, the default is enabled and selected first, so the
            // position never rests on a disabled entry. The filter also returns true for the
            // default, so its later turn in the loop keeps it enabled.
            IPositionMap<IndicatorPhrase> positionMap = phraseAdjustment.PositionMap;
            foreach (IndicatorPhrase phrase in positionMap.OrderedPositions)
            {
                bool enabled = isEnabled(phrase);
                if (!enabled && phraseAdjustment.Position == phrase)
                {
                    phraseAdjustment.PositionMap[defaultPhrase].Enabled = true;
                    phraseAdjustment.Position = defaultPhrase;
                }

                positionMap[phrase].Enabled = enabled;
            }
        }

        /// <summary>
        /// Rejects null, telephone phrases and numeric phrases other than the preset's own number.
        /// Example: with preset index 1, Two passes this test and One fails. The rest pass unless
        /// they are default phrases of the provider, with Personal always allowed and Normal
        /// allowed when _isPiccolo is set.
        /// </summary>
        private bool PhraseIsEnabled(IndicatorPhrase phrase)
        {
            if (phrase != null && !phrase.IsTelephone)
            {
                // The preset's number is computed before IsNumeric is tested, so a preset index
                // outside 0 to 3 throws for every non-null non-telephone phrase.
                if (phrase == GetPresetNumericPhrase() || !phrase.IsNumeric)
                {
                    return
                        !_voiceLanguageDataProvider.IsDefaultPhrase(phrase) || phrase == IndicatorPhrase.Personal || (_isPiccolo && phrase == IndicatorPhrase.Normal);
                }
            }

            return false;
        }

        /// <summary>
        /// Maps preset index 0, 1, 2, 3 to One, Two, Three, Four and throws for any other index.
        /// </summary>
        private IndicatorPhrase GetPresetNumericPhrase()
        {
            switch (_presetIndex)
            {
                case 0:
                    return IndicatorPhrase.One;
                case 1:
                    return IndicatorPhrase.Two;
                case 2:
                    return IndicatorPhrase.Three;
                case 3:
                    return IndicatorPhrase.Four;
                default:
                    throw new InvalidOperationException(FormattableString.Invariant($"Invalid preset index: {_presetIndex}"));
            }
        }

        #endregion
    }
}
