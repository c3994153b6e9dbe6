namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VirtualFitting.ComponentFramework.Data;
using VirtualFitting.Features.Framework.Adjustments;

using Common.Extensions.System;
using Common.Serialization;

/// <summary>An indicator group encapsulation.</summary>
public class IndicatorGroup :
        IIndicatorGroup,
        ISerializable
{
    #region Fields

    /// <summary>The indicators feature.</summary>
    private IIndicatorsFeature _indicatorsFeature;

    /// <summary>The indicator group.</summary>
    private IndicatorGroupId _indicatorGroupId;

    /// <summary>The level of tone.</summary>
    private int _toneLevel;

    /// <summary>The level of speech.</summary>
    private int _speechLevel;

    #endregion

    #region Events

    /// <summary>Event queue for all listeners interested in ToneLevelChanged events.</summary>
    public event EventHandler? ToneLevelChanged;

    /// <summary>Event queue for all listeners interested in SpeechLevelChanged events.</summary>
    public event EventHandler? SpeechLevelChanged;

    /// <summary>Event queue for all listeners interested in CanChangeLevelsChanged events.</summary>
    public event EventHandler? CanChangeLevelsChanged;

    #endregion

    #region Properties

    /// <summary>Gets the indicator group identifier.</summary>
    /// <value>The indicator group identifier.</value>
    public IndicatorGroupId IndicatorGroupId
    {
        get { return _indicatorGroupId; }
    }
    #endregion

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="IndicatorGroup"/> class.</summary>
    /// <param name="indicatorsFeature">The indicators feature.</param>
    /// <param name="indicatorGroupId">The indicator group identifier.</param>
    public IndicatorGroup(IIndicatorsFeature indicatorsFeature, IndicatorGroupId indicatorGroupId)
    {
        // None is rejected because IsInGroup never matches it, so the group would hold no
        // indicators and every level action would throw.
        if (indicatorGroupId == IndicatorGroupId.None)
        {
            throw new ArgumentOutOfRangeException(nameof(indicatorGroupId), "Indicator group id of None is not allowed.");
        }

        _indicatorsFeature = indicatorsFeature.ThrowIfNull(nameof(indicatorsFeature));
        _indicatorGroupId = indicatorGroupId;

        // When there is no speech language adjustment, no language subscription is made; the
        // CanChangeSpeech properties then skip the language check.
        if (_indicatorsFeature.SpeechLanguageAdjustment != null)
        {
            _indicatorsFeature.SpeechLanguageAdjustment.PositionChanged += (sender, args) =>
            {
                CanChangeLevelsChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        // Levels are computed before any indicator handlers are attached, so this first
        // calculation raises change events only to listeners already on this instance.
        SetInitialToneAndSpeechLevels();

        // Subscriptions cover every indicator in the group, whatever its style or enabled state,
        // so an indicator that later becomes eligible is already observed. The handlers are never
        // removed and keep this group alive as long as the indicators live.
        foreach (IIndicator indicator in indicatorsFeature.AllIndicators)
        {
            if (indicator.IsInGroup(indicatorGroupId))
            {
                indicator.Enabled.EnabledChanged += (sender, args) =>
                {
                    CanChangeLevelsChanged?.Invoke(this, EventArgs.Empty);
                };

                indicator.Enabled.PositionChanged += (sender, args) =>
                {
                    RecalculateToneOrSpeechLevelByIndicatorChange(indicator);
                };

                if (indicator.Level != null)
                {
                    indicator.Level.EnabledChanged += (sender, args) =>
                    {
                        RecalculateToneOrSpeechLevelByIndicatorChange(indicator);
                    };
                    indicator.Level.PositionChanged += (sender, args) =>
                    {
                        RecalculateToneOrSpeechLevelByIndicatorChange(indicator);
                    };

                    indicator.Level.PositionMap.AnyPositionItemChanged += (sender, args) =>
                    {
                        CanChangeLevelsChanged?.Invoke(this, EventArgs.Empty);
                    };
                }

                if (indicator.IndicatorStyle != null)
                {
                    // A style change within one category leaves both levels as they were; only a
                    // move between categories can shift which indicators count toward tone or
                    // speech.
                    indicator.IndicatorStyle.PositionChanged += (sender, args) =>
                    {
                        bool updateSpeechAndLevel = args.OldPosition?.Category != args.NewPosition?.Category;
                        RecalculateToneAndSpeechLevelByIndicatorStyleChange(updateSpeechAndLevel);
                    };
                }
            }
        }
    }
    #endregion

    #region IIndicatorGroup Members

    /// <summary>Gets the level of tone.</summary>
    /// <value>The level of tone.</value>
    public int ToneLevel
    {
        get 
        { 
            return _toneLevel; 
        }

        private set
        {
            if (_toneLevel != value)
            {
                _toneLevel = value;
                ToneLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Whether the level of tone can be incremented.
    /// </summary>
    /// <value>
    /// Whether the level of tone can be incremented.
    /// </value>
    public bool CanIncrementToneLevel
    {
        get 
        { 
            return _indicatorsFeature.AllIndicators.Any(x => 
                        x.MatchesGroupAndStyleAndAbleToHaveLevelChanged(_indicatorGroupId, IndicatorStyleCategory.Tonality) && 
                        x.Level.HasHigherEnabledPosition()); 
        }
    }

    /// <summary>
    /// Whether the level of tone can be decremented.
    /// </summary>
    /// <value>
    /// Whether the level of tone can be decremented.
    /// </value>
    public bool CanDecrementToneLevel
    {
        get 
        { 
            return _indicatorsFeature.AllIndicators.Any(x => 
                        x.MatchesGroupAndStyleAndAbleToHaveLevelChanged(_indicatorGroupId, IndicatorStyleCategory.Tonality) && 
                        x.Level.HasLowerEnabledPosition()); 
        }
    }

    /// <summary>
    /// Whether the level of tone can be reset.
    /// </summary>
    /// <value>
    /// Whether the level of tone can be reset.
    /// </value>
    public bool CanResetToneLevel
    {
        get 
        { 
            return _indicatorsFeature.AllIndicators.Any(x => 
                        x.MatchesGroupAndStyleAndAbleToHaveLevelChanged(_indicatorGroupId, IndicatorStyleCategory.Tonality) && 
                        x.Level.Position != _indicatorsFeature.GetDefaultLevels(x).ToneLevel); 
        }
    }

    /// <summary>Increments the level of tone.</summary>
    public void IncrementToneLevel()
    {
        // -1 marks "no step yet"; the step is taken from the first affected indicator only, on the
        // assumption that all share evenly spaced positions. For example, ordered positions 0, 2,
        // 4 give a step of 2.
        int stepSize = -1;

        AffectedIndicators affectedIndicators = new AffectedIndicators(_indicatorsFeature, _indicatorGroupId, IndicatorStyleCategory.Tonality, IndicatorGroupAction.Increment);

        foreach (IIndicator indicator in affectedIndicators.Indicators)
        {
            if (stepSize == -1)
            {
                // This needs at least two ordered positions; a map with one position throws here.
                stepSize = indicator.Level.PositionMap.OrderedPositions[1] - indicator.Level.PositionMap.OrderedPositions[0];
            }
            // Each indicator moves one position index, not one step, so an indicator with a
            // different spacing moves by its own amount.
            indicator.Level.PositionIndex++;
        }

        // No affected indicator means nothing moved; the caller should have checked
        // CanIncrementToneLevel first.
        if (stepSize == -1)
        {
            throw new InvalidOperationException("IncrementToneLevel called when no tone levels can be incremented.");
        }

        // Only the All group keeps its level by stepping; any other group recomputes its level
        // from the indicators through the change handlers.
        if (IndicatorGroupId == IndicatorGroupId.All)
        {
            ToneLevel += stepSize;
        }
    }

    /// <summary>Decrements the level of tone.</summary>
    public void DecrementToneLevel()
    {
        int stepSize = -1;

        AffectedIndicators affectedIndicators = new AffectedIndicators(_indicatorsFeature, _indicatorGroupId, IndicatorStyleCategory.Tonality, IndicatorGroupAction.Decrement);

        foreach (IIndicator indicator in affectedIndicators.Indicators)
        {
            if (stepSize == -1)
            {
                // This takes the same first-indicator step as the increment, and it is subtracted
                // below, so for positions 0, 2, 4 the level drops by 2.
                stepSize = indicator.Level.PositionMap.OrderedPositions[1] - indicator.Level.PositionMap.OrderedPositions[0];
            }

            indicator.Level.PositionIndex--;
        }

        if (stepSize == -1)
        {
            throw new InvalidOperationException("DecrementToneLevel called when no tone levels can be decremented.");
        }

        // The same rule applies as for the increment: only All steps its stored level.
        if (IndicatorGroupId == IndicatorGroupId.All)
        {
            ToneLevel -= stepSize;
        }
    }

    /// <summary>Resets the level of tone.</summary>
    public void ResetToneLevel()
    {
        // Reset selects every eligible indicator, including those already at their default, so the
        // whole set is placed again.
        AffectedIndicators affectedIndicators = new AffectedIndicators(_indicatorsFeature, _indicatorGroupId, IndicatorStyleCategory.Tonality, IndicatorGroupAction.Reset);

        foreach (IIndicator indicator in affectedIndicators.Indicators)
        {
            IndicatorDefaultLevels defaultLevels = _indicatorsFeature.GetDefaultLevels(indicator);
            // The default may be a disabled position, so the nearest enabled one is used instead.
            indicator.Level.SetClosestEnabledPosition(defaultLevels.ToneLevel);
        }

        if (IndicatorGroupId == IndicatorGroupId.All)
        {
            // For All, zero stands for "at defaults"; any other group gets its level from the
            // handlers.
            ToneLevel = 0;
        }
    }

    /// <summary>Gets the level of speech.</summary>
    /// <value>The level of speech.</value>
    public int SpeechLevel
    {
        get
        {
            return _speechLevel;
        }

        private set
        {
            if (_speechLevel != value)
            {
                _speechLevel = value;
                SpeechLevelChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Whether the level of speech can be incremented.
    /// </summary>
    /// <value>
    /// Whether the level of speech can be incremented.
    /// </value>
    public bool CanIncrementSpeechLevel
    {
        get 
        { 
            return 
                _indicatorsFeature
                    .AllIndicators
                    .Any(x => 
                        x.MatchesGroupAndStyleAndAbleToHaveLevelChanged(_indicatorGroupId, IndicatorStyleCategory.Audibility) && 
                        x.Level.HasHigherEnabledPosition()) && 
                _indicatorsFeature.SpeechLanguageAdjustment?.Position != IndicatorSpeechLanguage.None; 
        }
    }

    /// <summary>
    /// Whether the level of speech can be decremented.
    /// </summary>
    /// <value>
    /// Whether the level of speech can be decremented.
    /// </value>
    public bool CanDecrementSpeechLevel
    {
        get 
        { 
            return 
                _indicatorsFeature
                    .AllIndicators
                    .Any(x => 
                        x.MatchesGroupAndStyleAndAbleToHaveLevelChanged(_indicatorGroupId, IndicatorStyleCategory.Audibility) &&
                        x.Level.HasLowerEnabledPosition()) && 
                _indicatorsFeature.SpeechLanguageAdjustment?.Position != IndicatorSpeechLanguage.None; 
        }
    }

    /// <summary>
    /// Whether the level of speech can be reset.
    /// </summary>
    /// <value>
    /// Whether the level of speech can be reset.
    /// </value>
    public bool CanResetSpeechLevel
    {
        get 
        { 
            return 
                _indicatorsFeature
                    .AllIndicators
                    .Any(x => 
                        x.MatchesGroupAndStyleAndAbleToHaveLevelChanged(_indicatorGroupId, IndicatorStyleCategory.Audibility) && 
                        x.Level.Position != _indicatorsFeature.GetDefaultLevels(x).SpeechLevel) && 
                _indicatorsFeature.SpeechLanguageAdjustment?.Position != IndicatorSpeechLanguage.None; 
        }
    }

    /// <summary>Increments the level of speech.</summary>
    public void IncrementSpeechLevel()
    {
        int stepSize = -1;

        AffectedIndicators affectedIndicators = new AffectedIndicators(_indicatorsFeature, _indicatorGroupId, IndicatorStyleCategory.Audibility, IndicatorGroupAction.Increment);

        // New indices are worked out before anything is assigned, so handlers that fire during
        // assignment cannot change the targets of indicators not yet moved.
        int[] newPositionIndexes = affectedIndicators.Indicators.Select(ind => ind.Level.PositionIndex + 1).ToArray();
        for (int i = 0; i < affectedIndicators.Indicators.Length; i++)
        {
            IIndicator indicator = affectedIndicators.Indicators[i];
            if (stepSize == -1)
            {
                stepSize = indicator.Level.PositionMap.OrderedPositions[1] - indicator.Level.PositionMap.OrderedPositions[0];
            }
            indicator.Level.PositionIndex = newPositionIndexes[i];
        }

        if (stepSize == -1)
        {
            throw new InvalidOperationException("IncrementGlobalSpeechLevel called when no speech levels can be incremented");
        }

        if (IndicatorGroupId == IndicatorGroupId.All)
        {
            SpeechLevel += stepSize;
        }
    }

    /// <summary>Decrements the level of speech.</summary>
    public void DecrementSpeechLevel()
    {
        int stepSize = -1;

        AffectedIndicators affectedIndicators = new AffectedIndicators(_indicatorsFeature, _indicatorGroupId, IndicatorStyleCategory.Audibility, IndicatorGroupAction.Decrement);

        // As with increment, targets are captured before any assignment so that re-entrant
        // handlers do not shift them.
        int[] newPositionIndexes = affectedIndicators.Indicators.Select(ind => ind.Level.PositionIndex - 1).ToArray();
        for (int i = 0; i < affectedIndicators.Indicators.Length; i++)
        {
            IIndicator indicator = affectedIndicators.Indicators[i];
            if (stepSize == -1)
            {
                stepSize = indicator.Level.PositionMap.OrderedPositions[1] - indicator.Level.PositionMap.OrderedPositions[0];
            }
            indicator.Level.PositionIndex = newPositionIndexes[i];
        }

        if (stepSize == -1)
        {
            throw new InvalidOperationException("DecrementGlobalSpeechLevel called when no speech levels can be decremented.");
        }

        if (IndicatorGroupId == IndicatorGroupId.All)
        {
            SpeechLevel -= stepSize;
        }
    }

    /// <summary>Resets the level of speech.</summary>
    public void ResetSpeechLevel()
    {
        AffectedIndicators affectedIndicators = new AffectedIndicators(_indicatorsFeature, _indicatorGroupId, IndicatorStyleCategory.Audibility, IndicatorGroupAction.Reset);

        foreach (IIndicator indicator in affectedIndicators.Indicators)
        {
            IndicatorDefaultLevels defaultLevels = _indicatorsFeature.GetDefaultLevels(indicator);
            indicator.Level.SetClosestEnabledPosition(defaultLevels.SpeechLevel);
        }

        if (IndicatorGroupId == IndicatorGroupId.All)
        {
            // Zero for All means "at defaults", matching ResetToneLevel.
            SpeechLevel = 0;
        }
    }
    #endregion

    #region Internal Methods
    /// <summary>Sets the tone level to the highest one that's enabled.</summary>
    private void SetToneLevelToMaxEnabled()
    {
        int level = 0;
        // The null-conditional operator guards a missing indicator list; the level then stays 0.
        List<IIndicator>? enabledToneIndicators = _indicatorsFeature
            .AllIndicators
            ?.Where(x => 
                x.MatchesGroupAndStyleAndAbleToHaveLevelChanged(_indicatorGroupId, IndicatorStyleCategory.Tonality))
            .ToList();

        if (enabledToneIndicators != null && enabledToneIndicators.Count > 0)
        {
            // The group tone level is the highest relative level among eligible tone indicators.
            // For example, relative levels -2 and 1 give 1.
            level = enabledToneIndicators.Max(x => x.GetRelativeLevel());
        }

        // The setter raises ToneLevelChanged only when the value actually differs.
        ToneLevel = level;
    }

    /// <summary>Sets the speech level to the highest one that's enabled.</summary>
    private void SetSpeechLevelToMaxEnabled()
    {
        int level = 0;
        List<IIndicator>? enabledSpeechIndicators = _indicatorsFeature                     
            .AllIndicators
            ?.Where(x => 
                        x.MatchesGroupAndStyleAndAbleToHaveLevelChanged(_indicatorGroupId, IndicatorStyleCategory.Audibility))
            .ToList();

        if (enabledSpeechIndicators != null && enabledSpeechIndicators.Count > 0)
        {
            level = enabledSpeechIndicators.Max(x => x.GetRelativeLevel());
        }

        SpeechLevel = level;
    }

    /// <summary>Sets the initial tone and speech levels in this indicator group.</summary>
    internal void SetInitialToneAndSpeechLevels()
    {
        // Tone is set before speech, so ToneLevelChanged listeners see the old speech level.
        SetToneLevelToMaxEnabled();
        SetSpeechLevelToMaxEnabled();
    }

    /// <summary>
    /// Recalculates the tone or speech level by indicator change (this is important for 
    /// L,.. Disable operations where the tone level needs to adjust causing all indicators
    /// relative level(s) to be re-set.
    /// </summary>
    /// <param name="indicator">The indicator.</param>
    private void RecalculateToneOrSpeechLevelByIndicatorChange(IIndicator indicator)
    {
        // The All group keeps its level through explicit stepping and reset; recomputing it from a
        // maximum would overwrite that.
        if (IndicatorGroupId != IndicatorGroupId.All)
        {
            // An indicator with no style is only subscribed through the Enabled and Level handlers
            // and recomputes neither level. An indicator outside both
            // categories only triggers the notification below.
            if (indicator.IndicatorStyle?.Position.Category == IndicatorStyleCategory.Audibility)
            {
                SetSpeechLevelToMaxEnabled();
            }

            if (indicator.IndicatorStyle?.Position.Category == IndicatorStyleCategory.Tonality)
            {
                SetToneLevelToMaxEnabled();
            }
        }
        // Listeners are notified even when no level was recomputed, because enablement or position
        // changes can alter the Can* results.
        CanChangeLevelsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Recalculates the tone or speech level by indicator style change. (this is important for 
    /// L,.. Disable operations where the tone level needs to adjust causing all indicators
    /// relative level(s) to be re-set.)
    /// </summary>
    /// <param name="updateSpeechAndLevel">Whether speech and tone levels should be updated
    /// as well as the can change levels values.</param>
    private void RecalculateToneAndSpeechLevelByIndicatorStyleChange(bool updateSpeechAndLevel)
    {
        // Speech is recalculated before tone here, the opposite order to
        // SetInitialToneAndSpeechLevels.
        if (IndicatorGroupId != IndicatorGroupId.All && updateSpeechAndLevel)
        {
            SetSpeechLevelToMaxEnabled();
            SetToneLevelToMaxEnabled();
        }
        CanChangeLevelsChanged?.Invoke(this, EventArgs.Empty);
    }
    #endregion

    #region Nested Type: AffectedIndicators
    /// <summary>Values that represent matching IndicatorGroup actions.</summary>
    private enum IndicatorGroupAction
    {
        /// <summary>
        /// A constant representing that an individual wants to increment an indicators.
        /// </summary>
        Increment,

        /// <summary>
        /// A constant representing that an individual wants to decrement an indicators.
        /// </summary>
        Decrement,

        /// <summary>
        /// A constant representing that an individual wants to reset an indicators.
        /// </summary>
        Reset
    }

    /// <summary>
    /// An encapsulation of the indicators that are affected by indicator group actions.
    /// </summary>
    private class AffectedIndicators
    {
        public AffectedIndicators(IIndicatorsFeature indicatorsFeature, IndicatorGroupId indicatorGroupId, IndicatorStyleCategory styleCategory, IndicatorGroupAction action)
        {
            List<IIndicator> indicators = indicatorsFeature.AllIndicators
                .Where(x => x.MatchesGroupAndStyleAndAbleToHaveLevelChanged(indicatorGroupId, styleCategory) && CanPerformActionForIndicator(x, action))
                .ToList();

            // The indicators are copied to an array so callers can index them in parallel with
            // precomputed positions.
            Indicators = indicators.ToArray();
        }

        public IIndicator[] Indicators { get; }

        private static bool CanPerformActionForIndicator(IIndicator indicator, IndicatorGroupAction action)
        {
            switch (action)
            {
                case IndicatorGroupAction.Decrement:
                    return indicator.Level.HasLowerEnabledPosition();
                    
                case IndicatorGroupAction.Increment:
                    return indicator.Level.HasHigherEnabledPosition();
                
                case IndicatorGroupAction.Reset:
                    return true;

                default:
                    // An unknown action selects no indicators, so the calling method throws.
                    return false;
            }
        }
    }

    #endregion

    #region Implementation of ISerializable
    
    /// <inheritdoc />
    public void Serialize(Stream target, ISerializationStrategy serializationStrategy)
    {
        IndicatorGroupEntityV1 entity = new IndicatorGroupEntityV1
        {
            ToneLevel = ToneLevel, 
            SpeechLevel = SpeechLevel
        };

        ISerializer<IndicatorGroupEntityV1> serializer =
            serializationStrategy.GetSerializer<IndicatorGroupEntityV1>(new[] { typeof(IndicatorGroupEntityV1) });
        serializer.Serialize(entity, target);
    }

    /// <inheritdoc />
    public void Deserialize(Stream source, ISerializationStrategy serializationStrategy)
    {
        ISerializer<IndicatorGroupEntityV1> serializer =
            serializationStrategy.GetSerializer<IndicatorGroupEntityV1>(new[] { typeof(IndicatorGroupEntityV1) });
        IndicatorGroupEntityV1 entity = serializer.Deserialize(source);

        // Restored values go through the setters and raise change events when they differ. The
        // indicators themselves are not touched, so they can disagree with the restored levels
        // until the next recalculation.
        ToneLevel = entity.ToneLevel;
        SpeechLevel = entity.SpeechLevel;
    }

    #endregion
}
