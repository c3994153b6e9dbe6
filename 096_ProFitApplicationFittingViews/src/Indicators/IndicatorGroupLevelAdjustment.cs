/*
 * Exposes one indicator group's speech or tone level, read from a hearing aid's indicators
 * feature, as an integer fitting adjustment. The constructor looks up the group, builds the
 * position map, seeds base.Position with the live level and then subscribes to the group's events.
 * Writes to Position become single increment or decrement calls on the group. The group's change
 * events then rebuild the map and copy the new level back into base.Position. Enabled follows
 * whether any enabled indicator of this style category belongs to the group, and Dispose detaches
 * the handlers.
 */
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace ProFit.Application.FittingViews.Indicators
{
    public class IndicatorGroupLevelAdjustment : FittingAdjustmentBase<int>
    {
        /// <summary>
        /// Source of the indicator list used to recompute Enabled; _group is the entry for
        /// _indicatorGroupId taken from its IndicatorGroups.
        /// </summary>
        private readonly IIndicatorsFeature _feature;
        private readonly IIndicatorGroup _group;
        private readonly IndicatorGroupId _indicatorGroupId;
        private readonly IndicatorStyleCategory _indicatorStyleCategory;
        /// <summary>
        /// Used only to build the display label in GetAdjustmentName.
        /// </summary>
        private readonly IndicatorGroup _indicatorGroup;

        public IndicatorGroupLevelAdjustment(IIndicatorsFeature feature, IndicatorGroupId indicatorGroupId, IndicatorStyleCategory indicatorStyleCategory, IndicatorGroup indicatorGroup)
        {
            _feature = feature;
            // An id missing from the feature's groups fails here with ArgumentOutOfRangeException,
            // before any other field is set or any event is hooked.
            if (!feature.IndicatorGroups.TryGetValue(indicatorGroupId, out var group))
            {
                throw new ArgumentOutOfRangeException(nameof(indicatorGroupId), "Group not found.");
            }
            _group = group;
            _indicatorGroupId = indicatorGroupId;
            _indicatorStyleCategory = indicatorStyleCategory;
            _indicatorGroup = indicatorGroup;
            // The map is built before the first position write so that the current level is
            // already among the listed positions.
            UpdatePositionMap();
            base.Position = GetLevel();
            RegisterEvents();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            UnregisterEvents();
        }

        public override int Position
        {
            get { return base.Position; }
            // The value itself is never stored: only its direction against the live level matters,
            // and the group's level event then writes base.Position back. Setting a value equal to
            // the current level changes nothing.
            set
            {
                // Any larger value causes exactly one increment, however far it is from the level:
                // with a level of 10, writing 15 or 40 both call IncrementSpeechLevel once for
                // Speech. Categories other than Speech and Tone do nothing in either direction.
                if (value > GetLevel())
                {
                    switch (_indicatorStyleCategory)
                    {
                        case IndicatorStyleCategory.Speech:
                            _group.IncrementSpeechLevel();
                            break;
                        case IndicatorStyleCategory.Tone:
                            _group.IncrementToneLevel();
                            break;
                        default:
                            break;
                    }
                }
                else if (value < GetLevel())
                {
                    switch (_indicatorStyleCategory)
                    {
                        case IndicatorStyleCategory.Speech:
                            _group.DecrementSpeechLevel();
                            break;
                        case IndicatorStyleCategory.Tone:
                            _group.DecrementToneLevel();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the label shown for this adjustment; normalized selects
        /// UITranslator.GetNormalizedString over GetString for every piece. Speech picks the speech
        /// level label, and every other category falls through to the tone level label.
        /// </summary>
        public string GetAdjustmentName(bool normalized = false)
        {
            string levelLabel;
            switch (_indicatorStyleCategory)
            {
                case IndicatorStyleCategory.Speech:
                    {
                        levelLabel = GetString(ProFitStringEnums.ProFitStringKeys.virtualFitting__Indicators__speechLevelLabel, normalized);
                        break;
                    }
                default:
                case IndicatorStyleCategory.Tone:
                    {
                        levelLabel = GetString(ProFitStringEnums.ProFitStringKeys.virtualFitting__Indicators__toneLevelLabel, normalized);
                        break;
                    }
            }

            // A specific group gets its own label followed by a space and the level label; the All
            // group instead gets a single compatible-mode volume string, and levelLabel goes
            // unused.
            if (_indicatorGroupId != IndicatorGroupId.All)
            {
                return _indicatorGroup.ToLabel(normalized) + " " + levelLabel;
            }

            switch (_indicatorStyleCategory)
            {
                case IndicatorStyleCategory.Speech:
                    {
                        return GetString(ProFitStringEnums.ProFitStringKeys.virtualFitting__IndicatorsCompatibleMode__speechIndicatorVolume, normalized);
                    }
                default:
                case IndicatorStyleCategory.Tone:
                    {
                        return GetString(ProFitStringEnums.ProFitStringKeys.virtualFitting__IndicatorsCompatibleMode__toneIndicatorVolume, normalized);
                    }
            }
        }

        private static string GetString(ProFitStringEnums.ProFitStringKeys stringKey, bool normalized)
        {
            return normalized ? UITranslator.GetNormalizedString(stringKey) : UITranslator.GetString(stringKey);
        }

        /// <summary>
        /// Subscribes to CanChangeLevelsChanged for every category but to a level event only for
        /// Speech or Tone; UnregisterEvents mirrors this exactly, so the two must stay in step.
        /// </summary>
        private void RegisterEvents()
        {
            _group.CanChangeLevelsChanged += GroupCanChangeLevelsChanged;
            switch (_indicatorStyleCategory)
            {
                case IndicatorStyleCategory.Speech:
                    _group.SpeechLevelChanged += GroupOnLevelChanged;
                    break;
                case IndicatorStyleCategory.Tone:
                    _group.ToneLevelChanged += GroupOnLevelChanged;
                    break;
                default:
                    break;
            }
        }

        private void UnregisterEvents()
        {
            _group.CanChangeLevelsChanged -= GroupCanChangeLevelsChanged;
            switch (_indicatorStyleCategory)
            {
                case IndicatorStyleCategory.Speech:
                    _group.SpeechLevelChanged -= GroupOnLevelChanged;
                    break;
                case IndicatorStyleCategory.Tone:
                    _group.ToneLevelChanged -= GroupOnLevelChanged;
                    break;
                default:
                    break;
            }
        }

        private void GroupCanChangeLevelsChanged(object sender, EventArgs eventArgs)
        {
            // Enabled is true when at least one indicator has this style category, is enabled, and
            // either lies in this group or the id is All; if no indicator matches, it is false.
            var enabled = _feature.AllIndicators.Any(x => x.IndicatorStyle.Position.Category == _indicatorStyleCategory && (_indicatorGroupId == IndicatorGroupId.All || x.IndicatorType.GetGroupId() == _indicatorGroupId) && x.Enabled.Position);
            Enabled = enabled;

            // Whether the level can move may have changed, so the neighbouring positions are
            // rebuilt as well as the current one.
            UpdatePositionMap();
            base.Position = GetLevel();
        }

        private void GroupOnLevelChanged(object sender, EventArgs eventArgs)
        {
            UpdatePositionMap();
            base.Position = GetLevel();
        }

        /// <summary>
        /// Offers at most three positions: the live level, plus one step of 5 below and above where
        /// the group allows it. With a level of 10 and both directions open, this gives 5, 10 and
        /// 15, labelled "5", "10" and "15"; at a lower limit it gives only 10 and 15.
        /// </summary>
        private void UpdatePositionMap()
        {
            var values = new List<int>();
            var level = GetLevel();
            if (CanDecrementLevel()) { values.Add(level - 5); }
            values.Add(level);
            if (CanIncrementLevel()) { values.Add(level + 5); }
            UpdateAvailablePositions(values.ToArray(), values.Select(x => x.ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        /// <summary>
        /// Both direction checks return false for categories other than Speech and Tone, so the map
        /// for those categories holds only the level.
        /// </summary>
        private bool CanIncrementLevel()
        {
            switch (_indicatorStyleCategory)
            {
                case IndicatorStyleCategory.Speech:
                    return _group.CanIncrementSpeechLevel;
                case IndicatorStyleCategory.Tone:
                    return _group.CanIncrementToneLevel;
                default:
                    return false;
            }
        }

        private bool CanDecrementLevel()
        {
            switch (_indicatorStyleCategory)
            {
                case IndicatorStyleCategory.Speech:
                    return _group.CanDecrementSpeechLevel;
                case IndicatorStyleCategory.Tone:
                    return _group.CanDecrementToneLevel;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns 0 for categories other than Speech and Tone; together with both direction checks
        /// being false, this leaves a single position 0 that the Position setter never moves.
        /// </summary>
        private int GetLevel()
        {
            switch (_indicatorStyleCategory)
            {
                case IndicatorStyleCategory.Speech:
                    return _group.SpeechLevel;
                case IndicatorStyleCategory.Tone:
                    return _group.ToneLevel;
                default:
                    return 0;
            }
        }
    }
}
