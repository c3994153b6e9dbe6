/*
 * Turns one indicator's style, phrase, frequency and on/off sub-adjustments into a single list of
 * choices: speech phrases, pure-tone frequencies, a warble tone and a "none" entry.
 * UpdatePositions builds the labels and the StimulusPositions entries side by side, so a position
 * index names both a label and the stimulus behind it. Writing Position pushes that stimulus back
 * into the indicator through UpdateIndicator. When any sub-adjustment or the speech language
 * changes, the handlers rebuild the list and then recompute the index with GetPosition. Dispose
 * removes the same handlers that the constructor adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Resources;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.Indicators
{
    public class IndicatorStimulusAdjustment : FittingAdjustment
    {
        #region Properties
        public IIndicator Indicator { get; }
        public List<StimulusPosition> StimulusPositions { get; protected set; }
        protected readonly IIndicatorsFeature _indicatorsFeature;
        protected readonly IIndicatorsFeaturePreset _indicatorsPreset;
        protected readonly IEnvironmentsFeaturePreset _environmentsPreset;
        protected readonly bool _supportsParisIndicators;
        /// <summary>
        /// When false, the Tinnitus phrase is still listed while it is the indicator's current
        /// phrase, so an existing setting stays selectable.
        /// </summary>
        protected readonly bool _supportsTinnitus;

        #endregion

        #region Constructor

        public IndicatorStimulusAdjustment(IIndicator indicator, IIndicatorsFeature indicatorsFeature, IEnvironmentsFeaturePreset environmentsPreset, bool supportsParisIndicators, bool supportsTinnitus)
        {
            Indicator = indicator;
            _indicatorsFeature = indicatorsFeature;
            // The environment preset's index selects the matching indicators preset, so that index
            // must be valid for FeaturePresets.
            _indicatorsPreset = indicatorsFeature.FeaturePresets[environmentsPreset.PresetIndex];
            _environmentsPreset = environmentsPreset;
            _supportsParisIndicators = supportsParisIndicators;
            _supportsTinnitus = supportsTinnitus;

            // The list must exist before GetPosition runs, because GetPosition searches
            // StimulusPositions.
            UpdatePositions();

            // Setting base.Position skips the overriding setter, so building the adjustment does
            // not write back into the indicator.
            base.Position = GetPosition(Indicator);

            indicator.IndicatorStyle.PositionChanged += IndicatorOnPositionChanged;
            indicator.Enabled.PositionChanged += IndicatorOnPositionChanged;

            // Frequency and IndicatorPhrase can be null, so they are subscribed only when present;
            // Dispose uses the same checks.
            if (indicator.Frequency is not null)
            {
                indicator.Frequency.PositionChanged += IndicatorOnPositionChanged;
            }
            if (indicator.IndicatorPhrase is not null)
            {
                indicator.IndicatorPhrase.PositionChanged += IndicatorOnPositionChanged;
            }

            indicatorsFeature.SpeechLanguageAdjustment.PositionChanged += SpeechLanguageAdjustmentOnPositionChanged;
        }

        protected override void Dispose(bool disposing)
        {
            Indicator.IndicatorStyle.PositionChanged -= IndicatorOnPositionChanged;
            Indicator.Enabled.PositionChanged -= IndicatorOnPositionChanged;

            if (Indicator.Frequency is not null)
            {
                Indicator.Frequency.PositionChanged -= IndicatorOnPositionChanged;
            }
            if (Indicator.IndicatorPhrase is not null)
            {
                Indicator.IndicatorPhrase.PositionChanged -= IndicatorOnPositionChanged;
            }

            _indicatorsFeature.SpeechLanguageAdjustment.PositionChanged -= SpeechLanguageAdjustmentOnPositionChanged;
            base.Dispose(disposing);
        }
        #endregion

        #region Methods
        protected virtual void UpdatePositions()
        {
            // The two lists grow in step, so index i in the labels always describes
            // StimulusPositions[i]. A new StimulusPositions instance is created on every rebuild,
            // and the Position setter relies on that.
            var availablePositions = new List<string>();
            StimulusPositions = new List<StimulusPosition>();

            // Speech choices are offered only when the style map has Speech and a speech language
            // is selected.
            if (Indicator.IndicatorStyle.PositionMap.ContainsPosition(IndicatorStyle.Speech) &&
                _indicatorsFeature.SpeechLanguageAdjustment.Position != IndicatorSpeechLanguage.None)
            {
                // With no phrase adjustment there is just one speech entry, and its Phrase stays
                // null.
                if (Indicator.IndicatorPhrase == null)
                {
                    availablePositions.Add(Indicator.IndicatorStyle.GetCatLabelForPosition(IndicatorStyle.Speech));
                    StimulusPositions.Add(new StimulusPosition
                    {
                        Style = IndicatorStyle.Speech
                    });
                }
                else
                {
                    var defaultPhrase = _indicatorsPreset.GetDefaultIndicatorPhrase();

                    if (_environmentsPreset.Environment.Position.IsTelephoneRelatedEnvironment)
                    {
                        // In telephone environments every enabled phrase is listed. Ordering by (x
                        // != defaultPhrase) puts the default first, because false sorts before
                        // true, and OrderBy is stable, so the rest keep their map order.
                        foreach (var position in Indicator.IndicatorPhrase.PositionMap.GetEnabledPositions()
                            .OrderBy(x => (x != defaultPhrase)))
                        {
                            availablePositions.Add(Indicator.IndicatorPhrase.GetCatLabelForPosition(position));
                            StimulusPositions.Add(new StimulusPosition
                            {
                                Style = IndicatorStyle.Speech,
                                Phrase = position
                            });
                        }
                    }
                    else
                    {
                        availablePositions.Add(Indicator.IndicatorPhrase.GetCatLabelForPosition(defaultPhrase));
                        StimulusPositions.Add(new StimulusPosition
                        {
                            Style = IndicatorStyle.Speech,
                            Phrase = defaultPhrase
                        });

                        // After the default come the enabled phrases that are not numeric, not
                        // telephone and not the default, sorted by Name.
                        foreach (var position in Indicator.IndicatorPhrase.PositionMap
                            .ToOrderedEnumerable()
                            .Where(x =>
                                x.Value.Enabled
                                && x.Key != defaultPhrase
                                && !x.Key.IsNumeric
                                && !x.Key.IsTelephone
                                && (x.Key != IndicatorPhrase.Tinnitus || _supportsTinnitus || Indicator.IndicatorPhrase.Position == x.Key))
                            .Select(x => x.Key)
                            .OrderBy(x => x.Name))
                        {
                            availablePositions.Add(Indicator.IndicatorPhrase.GetCatLabelForPosition(position));
                            StimulusPositions.Add(new StimulusPosition()
                            {
                                Style = IndicatorStyle.Speech,
                                Phrase = position
                            });
                        }

                        // At most one numeric phrase is added, chosen by preset index: 0 adds One,
                        // 1 adds Two, 2 adds Three and 3 adds Four. Any other index adds none.
                        if (_environmentsPreset.PresetIndex == 0 && Indicator.IndicatorPhrase.PositionMap.ContainsPosition(IndicatorPhrase.One))
                        {
                            availablePositions.Add(Indicator.IndicatorPhrase.GetCatLabelForPosition(IndicatorPhrase.One));
                            StimulusPositions.Add(new StimulusPosition()
                            {
                                Style = IndicatorStyle.Speech,
                                Phrase = IndicatorPhrase.One
                            });
                        }
                        else if (_environmentsPreset.PresetIndex == 1 && Indicator.IndicatorPhrase.PositionMap.ContainsPosition(IndicatorPhrase.Two))
                        {
                            availablePositions.Add(Indicator.IndicatorPhrase.GetCatLabelForPosition(IndicatorPhrase.Two));
                            StimulusPositions.Add(new StimulusPosition()
                            {
                                Style = IndicatorStyle.Speech,
                                Phrase = IndicatorPhrase.Two
                            });
                        }
                        else if (_environmentsPreset.PresetIndex == 2 && Indicator.IndicatorPhrase.PositionMap.ContainsPosition(IndicatorPhrase.Three))
                        {
                            availablePositions.Add(Indicator.IndicatorPhrase.GetCatLabelForPosition(IndicatorPhrase.Three));
                            StimulusPositions.Add(new StimulusPosition()
                            {
                                Style = IndicatorStyle.Speech,
                                Phrase = IndicatorPhrase.Three
                            });
                        }
                        else if (_environmentsPreset.PresetIndex == 3 && Indicator.IndicatorPhrase.PositionMap.ContainsPosition(IndicatorPhrase.Four))
                        {
                            availablePositions.Add(Indicator.IndicatorPhrase.GetCatLabelForPosition(IndicatorPhrase.Four));
                            StimulusPositions.Add(new StimulusPosition()
                            {
                                Style = IndicatorStyle.Speech,
                                Phrase = IndicatorPhrase.Four
                            });
                        }
                    }
                }
            }

            // Tone choices are left out in telephone environments. Otherwise, if any style
            // position is a pure tone, each frequency gets an entry whose label is the frequency
            // and the Hz unit.
            if (!_environmentsPreset.Environment.Position.IsTelephoneRelatedEnvironment)
            {
                if (Indicator.IndicatorStyle.PositionMap.OrderedPositions.Any(p => p.IsPureTone))
                {
                    foreach (var frequency in Indicator.Frequency.PositionMap.OrderedPositions)
                    {
                        availablePositions.Add(frequency + " " + NGTranslationUtils.GetDormerex2String(DORMEREX2StringKeys.Integration_Common_Hz));
                        StimulusPositions.Add(new StimulusPosition()
                        {
                            Style = IndicatorStyle.Tone,
                            Frequency = frequency
                        });
                    }
                }
            }

            if (Indicator.IndicatorStyle.PositionMap.ContainsPosition(IndicatorStyle.WarbleTone))
            {
                // For MemoryChange indicators the warble tone appears only in telephone, Streaming
                // or PatientConfigured environments. All other indicator types get it whenever
                // their style map contains it.
                if (Indicator.IndicatorType != IndicatorEvent.MemoryChange ||
                   (_environmentsPreset.Environment.Position.IsTelephoneRelatedEnvironment ||
                   _environmentsPreset.Environment.Position == EnvironmentName.Streaming ||
                   _environmentsPreset.Environment.Position == EnvironmentName.PatientConfigured))
                {
                    availablePositions.Add(Indicator.IndicatorStyle.GetCatLabelForPosition(IndicatorStyle.WarbleTone));
                    StimulusPositions.Add(new StimulusPosition()
                    {
                        Style = IndicatorStyle.WarbleTone
                    });
                }
            }


            // A "none" entry is always offered in Streaming and PatientConfigured. Elsewhere it is
            // added only as a fallback when nothing else was added, so the list is never empty.
            if ((_environmentsPreset.Environment.Position == EnvironmentName.Streaming ||
                _environmentsPreset.Environment.Position == EnvironmentName.PatientConfigured)
                || StimulusPositions.Count == 0)
            {
                availablePositions.Add(UITranslator.GetString(ProFitStringKeys.Indicator_None));
                StimulusPositions.Add(new StimulusPosition()
                {
                    NoIndicator = true
                });
            }

            UpdateAvailablePositions(availablePositions.ToArray());

            // If there is only one available position, disable the selection, since there is no choice anyway.
            if (PositionMap.Count == 1)
            {
                PositionMap[0].Enabled = false;
            }
        }

        /// <summary>
        /// Any change to the indicator's sub-adjustments can change which choices exist, so the
        /// list is rebuilt before the index is matched again.
        /// </summary>
        private void IndicatorOnPositionChanged(object sender, EventArgs positionChangedEventArgs)
        {
            UpdatePositions();
            UpdateCurrentPosition();
        }

        private void SpeechLanguageAdjustmentOnPositionChanged(object sender, PositionChangedEventArgs<IndicatorSpeechLanguage> args)
        {
            UpdatePositions();
            UpdateCurrentPosition();
        }

        /// <summary>
        /// The position is written only when it differs, and it goes through base so the indicator
        /// is not written back.
        /// </summary>
        protected virtual void UpdateCurrentPosition()
        {
            var currentPosition = GetPosition(Indicator);

            if (Position != currentPosition)
            {
                base.Position = currentPosition;
            }
        }

        protected int GetPosition(IIndicator indicator)
        {
            // A disabled indicator maps to the "none" entry when one exists. Otherwise it falls
            // through and matches on its style, phrase or frequency.
            if (!indicator.Enabled.Position)
            {
                var noIndicatorIndex = StimulusPositions.FindIndex(x => x.NoIndicator);

                if (noIndicatorIndex > -1)
                {
                    return noIndicatorIndex;
                }
            }

            // FindIndex returns -1 when nothing matches. For example, with choices [default
            // phrase, phrase B, 500 Hz, 1000 Hz, warble], a pure-tone indicator at 1000 gives
            // index 3.
            if (indicator.IndicatorStyle.Position.IsPureTone)
            {
                return StimulusPositions.FindIndex(x => x.Frequency == indicator.Frequency.Position);
            }

            if (indicator.IndicatorStyle.Position == IndicatorStyle.Speech && indicator.IndicatorPhrase is not null)
            {
                return StimulusPositions.FindIndex(x => x.Phrase == indicator.IndicatorPhrase.Position);
            }

            // This covers the speech entry with no phrase and the warble tone, which are
            // identified by style alone.
            return StimulusPositions.FindIndex(x => x.Style == indicator.IndicatorStyle.Position);
        }

        /// <summary>
        /// Setting the position writes the chosen stimulus to the indicator first. That change can
        /// raise PositionChanged and rebuild the list, and the rebuild then stores the matching index.
        /// </summary>
        public override int Position
        {
            get => base.Position;
            set
            {
                // If the write to the indicator rebuilt the list, the handlers have already stored
                // the new index, and the old value might point at a different entry. The value is
                // stored directly only when no rebuild happened.
                var positionsBeforeUpdate = StimulusPositions;
                UpdateIndicator(Indicator, value);
                if (ReferenceEquals(positionsBeforeUpdate, StimulusPositions))
                {
                    base.Position = value;
                }
            }
        }

        protected void UpdateIndicator(IIndicator indicator, int position)
        {
            // If the on/off adjustment is itself disabled, the indicator is left unchanged. The
            // setter still stores the index, because no rebuild takes place.
            if (!indicator.Enabled.Enabled)
            {
                return;
            }

            var stimulusPosition = StimulusPositions[position];

            // On/off is written first. Choosing "none" turns the indicator off and leaves its
            // style, phrase and frequency as they were.
            indicator.Enabled.Position = !stimulusPosition.NoIndicator;

            if (stimulusPosition.NoIndicator)
            {
                return;
            }

            indicator.IndicatorStyle.Position = stimulusPosition.Style;

            // Tone entries also set the frequency and speech entries with a phrase also set the
            // phrase. A warble entry sets only the style.
            if (stimulusPosition.Style?.IsPureTone ?? false)
            {
                indicator.Frequency.Position = stimulusPosition.Frequency;
            }
            else if (stimulusPosition.Phrase != null)
            {
                indicator.IndicatorPhrase.Position = stimulusPosition.Phrase;
            }
        }
        #endregion

        #region Nested types

        /// <summary>
        /// One choice in the list. Only the fields that apply to its kind are set: "none" entries
        /// leave Style null, and non-tone entries keep Frequency at 0.
        /// </summary>
        public class StimulusPosition
        {
            public IndicatorStyle Style { get; set; }

            public int Frequency { get; set; }

            public IndicatorPhrase Phrase { get; set; }

            public bool NoIndicator { get; set; }
        }

        #endregion
    }
}
