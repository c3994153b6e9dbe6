/*
 * Presents one hearing-aid indicator, picked by its event and an optional preset index, as
 * editable enabled and stimulus settings across the left and right instruments. The indicator is
 * looked up on each side's virtual hearing aid through GetIndicator. SetActive builds per-side
 * enabled proxies and stimulus adjustments and hooks indicator, environment, best-fit,
 * communications and tone-generator events. SetInactive undoes those subscriptions and disposes
 * the stimulus adjustments. Event handlers rebuild EnabledAdjustment and StimulusAdjustment
 * through RefreshAdjustmentViewModels and raise change notifications for the many derived label,
 * tooltip and enabled-state properties, which are recomputed from the instruments on every read.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Input;
using UITranslator = ProFit.Framework.Components.UITranslator;

namespace ProFit.Application.FittingViews.Indicators;

/// <summary>
/// Most state is computed on demand from the instruments, so after any change that can affect a
/// derived property, the matching OnPropertyChanged call must be raised for the view to update.
/// </summary>
public class IndividualIndicatorViewModel : AdjustmentFittingViewModel
{
    readonly ICommand _playCommand;
    readonly ICommand _demoCommand;
    /// <summary>
    /// Filled per side in SetActive only for sides that have the indicator, read by
    /// GetStimulusAdjustment, and disposed in SetInactive.
    /// </summary>
    readonly Pair<IndicatorStimulusAdjustment> _stimulusAdjustments;
    private readonly IGenerateToneSequenceProvider _generateTones;
    protected readonly IndicatorAttributes _indicatorAttributes;
    /// <summary>
    /// Per-side enabled proxies created in SetActive and read by GetEnabledAdjustment; a side
    /// without the indicator keeps no entry.
    /// </summary>
    protected readonly Pair<IAdjustment<bool>> _enabledAdjustments = new Pair<IAdjustment<bool>>();
    BinauralBooleanAdjustmentCompositeViewModel _enabledAdjustment;
    BinauralOptionAdjustmentCompositeViewModel _stimulusAdjustment;
    /// <summary>
    /// Supplies the label prefix used in the session-notes text built by GetEnabledAdjustment.
    /// </summary>
    CompositeIndicatorModel _parentModel;

    /// <param name="context">See <see cref="AdjustmentFittingViewModel(IFittingViewModelContext)"/>.</param>
    /// <param name="indicatorAttributes">Attributes for the indicator to adjust.</param>
    /// <param name="parentModel">This <see cref="IndividualIndicatorViewModel"/>'s <see cref="CompositeIndicatorModel"/>.</param>
    /// <param name="playCommand">This <see cref="ICommand"/> will play test tones.</param>
    /// <param name="demoCommand">This <see cref="ICommand"/> will demo the indicators.</param>
    /// <param name="generateTones">Provides access to <see cref="ToneSequenceGenerator"/></param>
    public IndividualIndicatorViewModel(IFittingViewModelContext context, IndicatorAttributes indicatorAttributes,
                                        CompositeIndicatorModel parentModel, ICommand playCommand, ICommand demoCommand,
                                        IGenerateToneSequenceProvider generateTones)
        : base(context)
    {
        _generateTones = generateTones;
        _stimulusAdjustments = new Pair<IndicatorStimulusAdjustment>();
        _indicatorAttributes = indicatorAttributes;
        _playCommand = playCommand;
        _demoCommand = demoCommand;
        _parentModel = parentModel;
        // Starts with FittingSide.None and empty texts; UpdateProgramToolTip later fills the text
        // pair, side and title.
        BinauralToolTip = new BinauralToolTip(FittingSide.None, "", "", "", CrosTransmitterSide);
    }

    public string Label => _indicatorAttributes.Label;

    public string TextToSpeechPhrase => _indicatorAttributes.TextToSpeechPhrase;

    /// <summary>
    /// GetInstrument is dereferenced directly here, so only the hearing aid may be null, not the
    /// instrument.
    /// </summary>
    public string LeftProgramEnvironmentName => GetProgramEnvironmentName(GetInstrument(Side.Left).VirtualHearingAid);

    public string RightProgramEnvironmentName => GetProgramEnvironmentName(GetInstrument(Side.Right).VirtualHearingAid);

    public string ProgramEnvironmentName => GetProgramEnvironmentName(GetACurrentFittingInstrument().VirtualHearingAid);

    /// <summary>
    /// Returns null when there is no hearing aid. A custom preset gets the generic mobile-memory
    /// label. Otherwise the name comes from the environment at the preset index, which defaults to
    /// 0, and is null when the hearing aid has no environments feature.
    /// </summary>
    string GetProgramEnvironmentName(PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid vha)
    {
        if (vha == null)
        {
            return null;
        }

        int index = _indicatorAttributes.PresetIndex ?? 0;
        if (vha.IsCustomPreset(index))
        {
            return PresetUtils.GetGenericLocalizedMobileMemoryLabel(vha);
        }

        IEnvironmentsFeature environment = vha.GetComponent<IEnvironmentsFeature>();
        return environment?.FeaturePresets[index].Environment.Position.GetLocalizedName(vha, index);
    }

    /// <summary>
    /// For Binaural this is true if either single side has the preset. For a single side it checks
    /// that the product presets contain the preset index, and it gives false when the instrument or
    /// its hearing aid is null.
    /// </summary>
    public bool ExistsOnSide(FittingSide side)
    {
        if (side == FittingSide.Binaural)
        {
            return ExistsOnSide(FittingSide.Left) || ExistsOnSide(FittingSide.Right);
        }

        int index = _indicatorAttributes.PresetIndex ?? 0;
        return GetInstrument(side.ToPrinozo())?.VirtualHearingAid?.PresetConfiguration.ProductPresets.Contains(index)
            ?? false;
    }

    /// <summary>
    /// A null preset index maps to -1 and falls through to an empty string. Indexes 0 to 5 each get
    /// a fixed label; for example, index 2 gives the tertiary program label.
    /// </summary>
    public string ProgramIndexLabel => (_indicatorAttributes.PresetIndex ?? -1) switch
    {
        0 => UITranslator.GetString(ProFitStringKeys.IND_PROGRAM_INDEX_PRIMARY_PROGRAM_LABEL),
        1 => UITranslator.GetString(ProFitStringKeys.IND_PROGRAM_INDEX_SECONDARY_PROGRAM_LABEL),
        2 => UITranslator.GetString(ProFitStringKeys.IND_PROGRAM_INDEX_TERTIARY_PROGRAM_LABEL),
        3 => UITranslator.GetString(ProFitStringKeys.IND_PROGRAM_INDEX_QUATERNARY_PROGRAM_LABEL),
        4 => UITranslator.GetString(ProFitStringKeys.IND_PROGRAM_INDEX_QUINARY_PROGRAM_LABEL),
        5 => UITranslator.GetString(ProFitStringKeys.IND_PROGRAM_INDEX_STREAM_BOOST_PROGRAM_LABEL),
        _ => string.Empty
    };

    /// <summary>
    /// The lifted comparison is false for a null index, and it is also false for indexes 4 and 5,
    /// even though ProgramIndexLabel has labels for both.
    /// </summary>
    public bool ShowProgramIndexLabel => _indicatorAttributes.PresetIndex < 4;

    public bool IsStreamBoost => _indicatorAttributes.PresetIndex == 5;

    /// <summary>
    /// Compares plain strings, so two null names count as equal and do not make the names mixed.
    /// </summary>
    public bool ProgramEnvironmentNamesAreMixed =>
        SupportedSide == FittingSide.Binaural && LeftProgramEnvironmentName != RightProgramEnvironmentName;

    public bool IsPresetRelatedIndicator => _indicatorAttributes.IsPresetRelatedIndicator;

    /// <summary>
    /// Only tinnitus, volume-control and balance indicators show per-item enabled checkboxes.
    /// </summary>
    public bool ShowEnabledCheckboxesOnIndividualItems => IndicatorEvent.IsTinnitusIndicator ||
                                                          IndicatorEvent.IsVolumeControlIndicator ||
                                                          IndicatorEvent.IsBalanceIndicator;

    /// <inheritdoc cref="IsProgramTelephone(Side)" />
    public bool IsLeftProgramTelephone => IsProgramTelephone(Side.Left);

    /// <inheritdoc cref="IsProgramTelephone(Side)" />
    public bool IsRightProgramTelephone => IsProgramTelephone(Side.Right);

    /// <summary>
    /// Reads the telephone flag of the environment at the preset index, defaulting to 0, and gives
    /// false when the side has no hearing aid.
    /// </summary>
    bool IsProgramTelephone(Side side)
    {
        IVirtualHearingAid vha = GetInstrument(side).VirtualHearingAid;
        if (vha == null)
        {
            return false;
        }

        var environment = vha.GetComponent<IEnvironmentsFeature>();
        return environment.FeaturePresets[_indicatorAttributes.PresetIndex ?? 0].Environment.Position.IsTelephoneRelatedEnvironment;
    }

    public bool IsLeftEnabled
    {
        get
        {
            // Left counts as enabled only when three conditions hold: the left program's telephone
            // state equals SupportsTelephone, the current side includes left, and the left enabled
            // adjustment is selected. For example, with a telephone program and an indicator that
            // does not support telephone, this is false even if the checkbox is selected.
            if (IsLeftProgramTelephone == _indicatorAttributes.SupportsTelephone &&
                CurrentSide.IsSideIncluded(FittingSide.Left))
            {
                return EnabledAdjustment?.LeftAdjustment?.IsSelected ?? false;
            }

            return false;
        }
    }

    /// <summary>
    /// Depends only on the left member of the enabled adjustment, not on whether left is enabled.
    /// </summary>
    public bool IsLeftStimulusAvailable => EnabledAdjustment?.LeftAdjustment != null;

    public bool IsRightEnabled
    {
        get
        {
            // Mirrors IsLeftEnabled for the right side.
            if (IsRightProgramTelephone == _indicatorAttributes.SupportsTelephone &&
                CurrentSide.IsSideIncluded(FittingSide.Right))
            {
                return EnabledAdjustment?.RightAdjustment?.IsSelected ?? false;
            }

            return false;
        }
    }

    public string RightToolTipOverride
    {
        get
        {
            // No warning is shown when the right side is enabled or the event is not a memory
            // change.
            if (IsRightEnabled || IndicatorEvent != IndicatorEvent.MemoryChange)
            {
                return string.Empty;
            }

            // With exactly two fitting presets and a non-telephone program, the warning is
            // suppressed; the same case sets HideMixedRightStimulusToolTip.
            if (RightFI?.VirtualHearingAid?.PresetConfiguration.FittingPresets.Count == 2 && !IsRightProgramTelephone)
            {
                return string.Empty;
            }

            // A disabled telephone program points to the regular-program telephone warning; any
            // other disabled program points to the telephone-program warning.
            return IsRightProgramTelephone
                       ? UITranslator.GetString(ProFitStringKeys.IND_USE_REGULAR_PROGRAM_TELEPHONE_WARNING)
                       : UITranslator.GetString(ProFitStringKeys.IND_USE_TELEPHONE_PROGRAM_WARNING);
        }
    }

    public bool HideMixedRightStimulusToolTip
    {
        get
        {
            // True only for memory-change indicators on an instrument with exactly two fitting
            // presets whose program is not a telephone program.
            if (IndicatorEvent == IndicatorEvent.MemoryChange && RightFI?.VirtualHearingAid?.PresetConfiguration.FittingPresets.Count == 2)
            {
                return !IsRightProgramTelephone;
            }

            return false;
        }
    }

    public bool HideMixedLeftStimulusToolTip
    {
        get
        {
            // Same rule as HideMixedRightStimulusToolTip, applied to LeftFI and the left program.
            if (IndicatorEvent == IndicatorEvent.MemoryChange && LeftFI?.VirtualHearingAid?.PresetConfiguration.FittingPresets.Count == 2)
            {
                return !IsLeftProgramTelephone;
            }

            return false;
        }
    }

    public string LeftToolTipOverride
    {
        get
        {
            // Mirrors RightToolTipOverride for the left side.
            if (IsLeftEnabled || IndicatorEvent != IndicatorEvent.MemoryChange)
            {
                return string.Empty;
            }

            if (LeftFI?.VirtualHearingAid?.PresetConfiguration.FittingPresets.Count == 2 && !IsLeftProgramTelephone)
            {
                return string.Empty;
            }

            return IsLeftProgramTelephone
                       ? UITranslator.GetString(ProFitStringKeys.IND_USE_REGULAR_PROGRAM_TELEPHONE_WARNING)
                       : UITranslator.GetString(ProFitStringKeys.IND_USE_TELEPHONE_PROGRAM_WARNING);
        }
    }

    public string StandardToolTipOverride
    {
        get
        {
            // Unlike the per-side overrides, this does not suppress the warning for the
            // two-fitting-preset case.
            if (IndicatorEvent != IndicatorEvent.MemoryChange)
            {
                return string.Empty;
            }

            var regularProgramTelephoneMessage = UITranslator.GetString(ProFitStringKeys.IND_USE_REGULAR_PROGRAM_TELEPHONE_WARNING);
            var telephoneProgramMessage = UITranslator.GetString(ProFitStringKeys.IND_USE_TELEPHONE_PROGRAM_WARNING);

            // The first disabled side in iteration order picks the message, chosen by whether that
            // side's program is a telephone program. If every side is enabled, the result is an
            // empty string.
            foreach (Side singleSide in CurrentSide.GetSingleDormerex2SideIterator())
            {
                if (singleSide == Side.Left && !IsLeftEnabled && IsLeftProgramTelephone)
                {
                    return regularProgramTelephoneMessage;
                }

                if (singleSide == Side.Left && !IsLeftEnabled && !IsLeftProgramTelephone)
                {
                    return telephoneProgramMessage;
                }

                if (singleSide == Side.Right && !IsRightEnabled && IsRightProgramTelephone)
                {
                    return regularProgramTelephoneMessage;
                }

                if (singleSide == Side.Right && !IsRightEnabled && !IsRightProgramTelephone)
                {
                    return telephoneProgramMessage;
                }
            }

            return string.Empty;
        }
    }

    public string ShortDisplayString
    {
        get
        {
            // For memory changes, the text is the program index label with colons removed when
            // ShowProgramIndexLabel is true, and the environment name otherwise. For any other
            // event it is Label.
            string displayString = IndicatorEvent == IndicatorEvent.MemoryChange
                                       ? (ShowProgramIndexLabel ? ProgramIndexLabel.Replace(":", string.Empty) : ProgramEnvironmentName)
                                       : Label;

            // The text appears only if an included side is enabled; for example, Binaural with
            // only right enabled still shows it. Any other CurrentSide value throws.
            return CurrentSide switch
                   {
                       FittingSide.Right => IsRightEnabled ? displayString : string.Empty,
                       FittingSide.Left => IsLeftEnabled ? displayString : string.Empty,
                       FittingSide.Binaural => IsLeftEnabled || IsRightEnabled ? displayString : string.Empty,
                       _ => throw new InvalidOperationException($"Unexpected state for {nameof(CurrentSide)}: {CurrentSide}")
                   };
        }
    }

    public bool IsRightStimulusAvailable => EnabledAdjustment?.RightAdjustment != null;

    public IndicatorEvent IndicatorEvent => _indicatorAttributes.IndicatorEvent;

    /// <summary>
    /// Initial implementation requirements:
    /// Tones programs should match
    ///
    /// Edit: December 30, 2019
    /// This should match the indicator enabled adjustment
    /// Edit: February 3, 2020
    /// Added check to prevent label from being enabled when generating tones for telephone program changes
    /// </summary>
    public bool ProgramLabelEnabled => IndicatorEvent != IndicatorEvent.MemoryChange || IsIndicatorEnabledForCurrentSide;

    /// <summary>
    /// IsIndicatorEnabledForCurrentSide must be enabled for the specific indicator to be enabled for tone / voice generation
    /// Edit: December 16, 2019
    /// </summary>
    public bool IsIndicatorEnabledForCurrentSide
    {
        get
        {
            // True as soon as any side in CurrentSide has an indicator whose Enabled position is
            // true; sides without the indicator are skipped.
            foreach (Side currentSide in CurrentSide.GetSingleDormerex2SideIterator())
            {
                if (GetIndicator(currentSide)?.Enabled.Position == true)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Assigned by RefreshAdjustmentViewModels(bool) only when the enabled adjustment is being
    /// rebuilt.
    /// </summary>
    public BinauralBooleanAdjustmentCompositeViewModel EnabledAdjustment
    {
        get => _enabledAdjustment;
        protected set => SetProperty(ref _enabledAdjustment, value);
    }

    /// <summary>
    /// Reassigned on every call of RefreshAdjustmentViewModels(bool).
    /// </summary>
    public BinauralOptionAdjustmentCompositeViewModel StimulusAdjustment
    {
        get => _stimulusAdjustment;
        protected set => SetProperty(ref _stimulusAdjustment, value);
    }

    /// <summary>
    /// T2Wake indicators block manual changes on both sides; every other event blocks none.
    /// </summary>
    public FittingSide PreventManualChangesForSide => IndicatorEvent == IndicatorEvent.T2Wake ? FittingSide.Binaural : FittingSide.None;

    public IndicatorStyle IndicatorType
    {
        get
        {
            // Takes the style from the first side in CurrentSide that has the indicator; it is
            // null when no side has one.
            foreach (Side currentSide in CurrentSide.GetSingleDormerex2SideIterator())
            {
                IIndicator indicator = GetIndicator(currentSide);
                if (indicator != null)
                {
                    return indicator.IndicatorStyle.Position;
                }
            }

            return null;
        }
    }

    public bool IndicatorHasToneStimulusOptions
    {
        get
        {
            // Only the first side found is inspected, so a tone option present only on the other
            // side is not reported.
            foreach (Side currentSide in CurrentSide.GetSingleDormerex2SideIterator())
            {
                IIndicator indicator = GetIndicator(currentSide);
                if (indicator != null)
                {
                    return indicator.IndicatorStyle.PositionMap.OrderedPositions.Any(p => p.Category == IndicatorStyleCategory.Tone);
                }
            }

            return false;
        }
    }
    public bool IndicatorHasSpeechStimulusOptions
    {
        get
        {
            // Same first-side rule as IndicatorHasToneStimulusOptions, checking for the speech
            // category instead.
            foreach (Side currentSide in CurrentSide.GetSingleDormerex2SideIterator())
            {
                IIndicator indicator = GetIndicator(currentSide);
                if (indicator != null)
                {
                    return indicator.IndicatorStyle.PositionMap.OrderedPositions.Any(p => p.Category == IndicatorStyleCategory.Speech);
                }
            }

            return false;
        }
    }

    /// <summary>
    /// True when IndicatorType found an indicator on some side of CurrentSide.
    /// </summary>
    public bool IndicatorExistsOnCurrentSide => IndicatorType != null;

    public ICommand PlayCommand => _playCommand;

    public ICommand DemoCommand => _demoCommand;

    public BinauralToolTip BinauralToolTip { get; }
    
    /// <summary>
    /// Determines if the device has an indicator communications task in progress
    /// Useful to disable indicator controls when an indicator communication is in progress
    /// </summary>
    public bool IndicatorCommunicationsTaskInProgress =>
        SupportedSide.GetSingleDormerex2SideIterator().Any(
            singleSide => FittingDataManager.CommServices.CommunicationsManager.GetDeviceModel(singleSide)?.IndicatorCommunicationsTaskInProgress == true);

    /// <summary>
    /// Text for the hint popup, taken straight from the indicator attributes.
    /// </summary>
    public string IndividualIndicatorHintPopupText => _indicatorAttributes.Hint;

    /// <summary>
    /// The per-side proxies and adjustments are built before base.SetActive runs, and the
    /// environment-name notifications are raised after it.
    /// </summary>
    protected override void SetActive()
    {
        foreach (Side currentSide in SupportedSide.GetSingleDormerex2SideIterator())
        {
            // Uses the Instruments indexer, while other members reach instruments through
            // GetInstrument.
            IFittingInstrument instrument = Instruments[currentSide];
            IIndicator indicator = GetIndicator(currentSide);

            if (indicator != null)
            {
                SubscribeToIndicatorEvents(indicator);

                // Best-fit and environment events are hooked only on sides where the indicator
                // exists; SetInactive unhooks them under the same condition.
                instrument.BestFitter.BestFitStarting += BestFitter_BestFitStarting;
                instrument.BestFitter.BestFitComplete += BestFitter_BestFitComplete;

                var indicators = instrument.VirtualHearingAid.GetComponent<IIndicatorsFeature>();
                // The environment feature is dereferenced without a null check, so a side that has
                // the indicator is expected to have environments.
                var environment = instrument.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[_indicatorAttributes.PresetIndex ?? 0];
                environment.Environment.PositionChanged += Environment_PositionChanged;

                // The proxy pairs the indicator's Enabled setting with the program environment it
                // belongs to.
                _enabledAdjustments[currentSide] = new IndicatorEnabledAdjustmentProxy(indicator, environment);

                _stimulusAdjustments[currentSide] = new IndicatorStimulusAdjustment(
                    indicator,
                    indicators,
                    environment,
                    instrument.VirtualHearingAid.SupportsCloudFeatures(),
                    instrument.TinnitusManager.IsTinnitusSupported);
            }

            // The communications subscription is made for every supported side, whether or not the
            // indicator exists there.
            instrument.CommServices.CommunicationsManager.GetDeviceModel(currentSide).IndicatorCommunicationsTaskInProgressChanged +=
                OnIndicatorCommunicationsTaskInProgressChanged;
        }

        // Start and completion events of tone sequences re-query whether PlayCommand can execute.
        _generateTones.ToneSequenceGenerator.FeatureCommandInitiated += ToneSequenceGenerator_FeatureCommandInitiated;
        _generateTones.ToneSequenceGenerator.FeatureCommandCompleted += ToneSequenceGenerator_FeatureCommandCompleted;

        // The tooltip is filled before base.SetActive so it already has names and a title.
        UpdateProgramToolTip();

        base.SetActive();

        // Raised after base.SetActive, because these names depend on the instruments' current
        // environments.
        OnPropertyChanged(nameof(LeftProgramEnvironmentName));
        OnPropertyChanged(nameof(RightProgramEnvironmentName));
        OnPropertyChanged(nameof(ProgramEnvironmentName));
        OnPropertyChanged(nameof(ProgramEnvironmentNamesAreMixed));
        OnPropertyChanged(nameof(IsRightProgramTelephone));
        OnPropertyChanged(nameof(IsLeftProgramTelephone));
    }

    /// <summary>
    /// Subscribe to events related to the indicators on the hearing aid.
    /// </summary>
    protected virtual void SubscribeToIndicatorEvents(IIndicator indicator)
    {
        indicator.Enabled.PositionChanged += Enable_PositionChanged;
        indicator.Enabled.EnabledChanged += Enable_EnabledChanged;

        // Frequency can be null for some indicators.
        if (indicator.Frequency != null)
        {
            indicator.Frequency.PositionMap.AnyPositionItemChanged += Frequency_PositionMapChanged;
        }
    }

    /// <summary>
    /// Unsubscribe from events on the indicators in the hearing aid.
    /// </summary>
    protected virtual void UnsubscribeFromIndicatorEvents(IIndicator indicator)
    {
        indicator.Enabled.PositionChanged -= Enable_PositionChanged;
        indicator.Enabled.EnabledChanged -= Enable_EnabledChanged;

        // Frequency can be null for some indicators.
        if (indicator.Frequency != null)
        {
            indicator.Frequency.PositionMap.AnyPositionItemChanged -= Frequency_PositionMapChanged;
        }
    }

    /// <summary>
    /// Toggles only the Enabled handlers, leaving the Frequency handler attached.
    /// Enable_PositionChanged uses it to suspend itself during a refresh.
    /// </summary>
    private void SubscribeToIndicatorEnabledChanged(bool unsubscribe)
    {
        foreach (Side currentSide in SupportedSide.GetSingleDormerex2SideIterator())
        {
            IIndicator indicator = GetIndicator(currentSide);
            if (indicator != null)
            {
                if (unsubscribe)
                {
                    indicator.Enabled.PositionChanged -= Enable_PositionChanged;
                    indicator.Enabled.EnabledChanged -= Enable_EnabledChanged;
                }
                else
                {
                    indicator.Enabled.PositionChanged += Enable_PositionChanged;
                    indicator.Enabled.EnabledChanged += Enable_EnabledChanged;
                }
            }
        }
    }

    /// <summary>
    /// base.SetInactive runs first, and then each subscription made in SetActive is removed under
    /// the same per-side conditions.
    /// </summary>
    protected override void SetInactive()
    {
        base.SetInactive();

        foreach (Side currentSide in SupportedSide.GetSingleDormerex2SideIterator())
        {
            IFittingInstrument instrument = GetInstrument(currentSide);
            IIndicator indicator = GetIndicator(currentSide);
            if (indicator != null)
            {
                UnsubscribeFromIndicatorEvents(indicator);

                instrument.BestFitter.BestFitStarting -= BestFitter_BestFitStarting;
                instrument.BestFitter.BestFitComplete -= BestFitter_BestFitComplete;
                var environment = instrument.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets[_indicatorAttributes.PresetIndex ?? 0];
                environment.Environment.PositionChanged -= Environment_PositionChanged;
            }

            instrument.CommServices.CommunicationsManager.GetDeviceModel(currentSide).IndicatorCommunicationsTaskInProgressChanged -=
                OnIndicatorCommunicationsTaskInProgressChanged;

            // GetValue with a null check covers sides where SetActive created no stimulus
            // adjustment.
            _stimulusAdjustments.GetValue(currentSide)?.Dispose();
        }

        // Detached here so that an inactive view stops re-querying PlayCommand.
        _generateTones.ToneSequenceGenerator.FeatureCommandInitiated -= ToneSequenceGenerator_FeatureCommandInitiated;
        _generateTones.ToneSequenceGenerator.FeatureCommandCompleted -= ToneSequenceGenerator_FeatureCommandCompleted;
    }

    /// <summary>
    /// Always rebuilds the enabled adjustment too, so the base refresh and this class's refresh
    /// happen together.
    /// </summary>
    protected override void RefreshAdjustmentViewModels()
    {
        base.RefreshAdjustmentViewModels();
        RefreshAdjustmentViewModels(true);
    }

    /// <summary>
    /// The tooltip and side-dependent flags are refreshed before base.OnSideChanged. The cast of
    /// DemoCommand means the constructor must receive DelegateCommand instances, or an
    /// InvalidCastException is thrown here.
    /// </summary>
    protected override void OnSideChanged(EventArgs e)
    {
        UpdateProgramToolTip();
        OnPropertyChanged(nameof(StandardToolTipOverride));
        OnPropertyChanged(nameof(IsRightEnabled));
        OnPropertyChanged(nameof(IsRightStimulusAvailable));
        OnPropertyChanged(nameof(IsLeftEnabled));
        OnPropertyChanged(nameof(IsLeftStimulusAvailable));
        OnPropertyChanged(nameof(ProgramLabelEnabled));
        OnPropertyChanged(nameof(IndicatorExistsOnCurrentSide));
        ((DelegateCommand)DemoCommand).FireCanExecuteChanged();

        base.OnSideChanged(e);
    }

    /// <summary>
    /// When both sides are supported, changes are applied binaurally only if both left and right
    /// are enabled.
    /// </summary>
    protected override bool ShouldApplyChangesBinaurally()
    {
        if (SupportedSide == FittingSide.Binaural)
        {
            return IsRightEnabled && IsLeftEnabled;
        }

        return base.ShouldApplyChangesBinaurally();
    }

    /// <param name="refreshEnabledAdjustment">
    /// Whether the enabled adjustment view model should be refreshed when this
    /// method is invoked. This is needed as the enabled adjustments changed
    /// event can trigger another refresh.
    /// </param>
    protected virtual void RefreshAdjustmentViewModels(bool refreshEnabledAdjustment)
    {
        if (refreshEnabledAdjustment)
        {
            // The enabled checkbox is named with Label, and its tooltip is the adjustment's
            // ToString.
            var enabledFactory = new BooleanAdjustmentViewModelFactory
                                 {
                                     Name = Label,
                                     GetToolTip = GetAdjustmentToolTip
                                 };

            EnabledAdjustment = RefreshAdjustmentViewModel(EnabledAdjustment,
                                                           enabledFactory,
                                                           GetEnabledAdjustment,
                                                           true);
        }

        // The list holds a single pair and only its first element is used. The pair is filled only
        // for sides in CurrentSide, so other sides stay unset.
        List<IPair<IIndicator>> indicators = new List<IPair<IIndicator>>();
        var indicatorPair = new Pair<IIndicator>();
        foreach (Side currentSide in CurrentSide.GetSingleDormerex2SideIterator())
        {
            indicatorPair[currentSide] = GetIndicator(currentSide);
        }
        indicators.Add(indicatorPair);

        // The factory receives a predicate that decides whether left and right stimulus positions
        // must match.
        var stimulusFactory = GetStimulusOptionAdjustmentViewModelFactory(indicators.First());
        StimulusAdjustment = RefreshAdjustmentViewModel(StimulusAdjustment,
                                                        stimulusFactory,
                                                        GetStimulusAdjustment);

        // Enabled state and environment names may change after a rebuild, so both commands
        // re-query CanExecute as well.
        OnPropertyChanged(nameof(ProgramLabelEnabled));
        OnPropertyChanged(nameof(ProgramEnvironmentName));
        OnPropertyChanged(nameof(LeftProgramEnvironmentName));
        OnPropertyChanged(nameof(RightProgramEnvironmentName));
        OnPropertyChanged(nameof(IsLeftEnabled));
        OnPropertyChanged(nameof(IsRightEnabled));
        OnPropertyChanged(nameof(PreventManualChangesForSide));
        ((DelegateCommand)DemoCommand).FireCanExecuteChanged();
        ((DelegateCommand)PlayCommand).FireCanExecuteChanged();
    }

    /// <summary>
    /// When a preset index is set, the lookup uses that preset's indicators; otherwise it uses the
    /// feature-level indicators. TryGetValue leaves the result null when the event is absent, and a
    /// missing feature also gives null.
    /// </summary>
    protected IIndicator GetIndicator(Side side)
    {
        var indicatorsFeature = GetInstrument(side).VirtualHearingAid.GetComponent<IIndicatorsFeature>();

        if (indicatorsFeature == null)
        {
            return null;
        }

        if (_indicatorAttributes.PresetIndex.HasValue)
        {
            indicatorsFeature.FeaturePresets[_indicatorAttributes.PresetIndex.Value].Indicators.TryGetValue(
                _indicatorAttributes.IndicatorEvent, out var indicatorByPreset);
            return indicatorByPreset;
        }

        indicatorsFeature.Indicators.TryGetValue(_indicatorAttributes.IndicatorEvent, out var indicatorByEvent);
        return indicatorByEvent;
    }

    /// <summary>
    /// The session-notes text joins the parent label and this label with " - ", so parent P and
    /// label L give "P - L", with a normalized variant built the same way.
    /// </summary>
    protected AdjustmentInfo<bool> GetEnabledAdjustment(IFittingInstrument instrument)
    {
        return CreateAdjustmentInfo(_enabledAdjustments.GetValue(instrument.Side),
                                    new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.Undo_ProgAdj_Change)),
                                    SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
                                        SessionNotesAdjustment.PresetIndicatorAdjustment,
                                        (_parentModel.Label + " - " + Label, _parentModel.Label + " - " + _indicatorAttributes.NormalizedLabel)));
    }

    /// <summary>
    /// For memory changes, the session-notes label is only the stimulus-type header. Other events
    /// prefix it with the label and a space, in both localized and normalized forms. The undo text
    /// also differs for memory changes, and the preset index is passed along.
    /// </summary>
    protected virtual AdjustmentInfo<int> GetStimulusAdjustment(IFittingInstrument fi)
    {
        string SessionNotesLabels(bool normalized = false)
        {
            var stringBuilder = new StringBuilder();

            if (_indicatorAttributes.IndicatorEvent != IndicatorEvent.MemoryChange)
            {
                stringBuilder.Append(normalized ? _indicatorAttributes.NormalizedLabel : Label);
                stringBuilder.Append(' ');
            }

            stringBuilder.Append(normalized ? UITranslator.GetNormalizedString(ProFitStringKeys.IND_STIMULUS_TYPE_HEADER): UITranslator.GetString(ProFitStringKeys.IND_STIMULUS_TYPE_HEADER));

            return stringBuilder.ToString();
        }

        return CreateAdjustmentInfo(_stimulusAdjustments.GetValue(fi.Side),
                                      new AdjustmentUndoTextInfo(_indicatorAttributes.IndicatorEvent == IndicatorEvent.MemoryChange
                                                                          ? UITranslator.GetString(ProFitStringKeys.Undo_Preset_Indicator_Stimulus_Adj)
                                                                          : UITranslator.GetString(ProFitStringKeys.Undo_ProgAdj_Change)),
                                      SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.PresetIndicatorAdjustment,
                                                                                                               (SessionNotesLabels(), SessionNotesLabels(normalized: true)), _indicatorAttributes.PresetIndex));
    }

    /// <summary>
    /// The side argument is ignored, so both sides show the adjustment's own string form.
    /// </summary>
    protected string GetAdjustmentToolTip(IAdjustment<bool> adjustment, FittingSide side)
    {
        return adjustment.ToString();
    }

    /// <summary>
    /// The predicate is evaluated by the factory with the pair it is given.
    /// </summary>
    protected IOptionAdjustmentViewModelFactory<int> GetStimulusOptionAdjustmentViewModelFactory(IReadOnlyPair<IIndicator> indicators)
    {
        return new StimulusOptionAdjustmentViewModelFactory(indicators, i => IndicatorSidesPositionsShouldMatch(i));
    }

    /// <summary>
    /// A pair that is not binaural never forces a match. A binaural pair does match, except for
    /// memory-change indicators whose left and right environment names differ.
    /// </summary>
    private bool IndicatorSidesPositionsShouldMatch(IReadOnlyPair<IIndicator> indicators)
    {
        if (indicators.SupportedSide != FittingSide.Binaural)
        {
            return false;
        }

        //If tone for instrument adjustment and left and right programs do not match then do not match the tones
        return (IndicatorEvent != IndicatorEvent.MemoryChange || !ProgramEnvironmentNamesAreMixed);
    }

    /// <summary>
    /// The Enabled handlers are detached while the view models are rebuilt, so Enabled changes
    /// raised during the refresh do not call back into this handler, and they are reattached
    /// afterwards.
    /// </summary>
    protected virtual void Enable_PositionChanged(object sender, EventArgs e)
    {
        SubscribeToIndicatorEnabledChanged(unsubscribe: true);

        RefreshAdjustmentViewModels(true);
        OnPropertyChanged(nameof(IsRightEnabled));
        OnPropertyChanged(nameof(IsLeftEnabled));
        OnPropertyChanged(nameof(ProgramLabelEnabled));
        ((DelegateCommand)DemoCommand).FireCanExecuteChanged();

        SubscribeToIndicatorEnabledChanged(unsubscribe: false);
    }

    /// <summary>
    /// Refreshes without rebuilding EnabledAdjustment, as the parameter description of
    /// RefreshAdjustmentViewModels(bool) requires for this event.
    /// </summary>
    protected virtual void Enable_EnabledChanged(object sender, EventArgs e)
    {
        RefreshAdjustmentViewModels(false);
    }

    /// <summary>
    /// Goes through the parameterless override, so it runs both the base refresh and the full
    /// refresh of this class.
    /// </summary>
    protected virtual void Frequency_PositionMapChanged(object sender, EventArgs e)
    {
        RefreshAdjustmentViewModels();
    }

    /// <summary>
    /// Only raises the notification; the property re-reads every device model when the view asks
    /// for it.
    /// </summary>
    protected void OnIndicatorCommunicationsTaskInProgressChanged(object sender, EventArgs args)
    {
        OnPropertyChanged(nameof(IndicatorCommunicationsTaskInProgress));
    }

    /// <summary>
    /// A completed tone command may make PlayCommand executable again.
    /// </summary>
    protected void ToneSequenceGenerator_FeatureCommandCompleted(object sender, FeatureCommandCompletedEventArgs e)
    {
        ((DelegateCommand)PlayCommand).FireCanExecuteChanged();
    }

    /// <summary>
    /// A started tone command may make PlayCommand non-executable.
    /// </summary>
    protected void ToneSequenceGenerator_FeatureCommandInitiated(object sender, SideEventArgs e)
    {
        ((DelegateCommand)PlayCommand).FireCanExecuteChanged();
    }

    /// <summary>
    /// Indicator handlers are detached while a best fit runs, so each individual indicator change
    /// does not trigger its own refresh.
    /// </summary>
    private void BestFitter_BestFitStarting(object sender, EventArgs e)
    {
        foreach (Side currentSide in SupportedSide.GetSingleDormerex2SideIterator())
        {
            IIndicator indicator = GetIndicator(currentSide);
            if (indicator != null)
            {
                UnsubscribeFromIndicatorEvents(indicator);
            }
        }
    }

    /// <summary>
    /// After the best fit, the handlers are reattached and a single refresh picks up all changes at
    /// once.
    /// </summary>
    private void BestFitter_BestFitComplete(object sender, EventArgs e)
    {
        foreach (Side currentSide in SupportedSide.GetSingleDormerex2SideIterator())
        {
            IIndicator indicator = GetIndicator(currentSide);
            if (indicator != null)
            {
                SubscribeToIndicatorEvents(indicator);
            }
        }

        RefreshAdjustmentViewModels();
    }

    /// <summary>
    /// A program environment change can alter names, the telephone flags and, through them, the
    /// enabled flags, so all of these are re-raised.
    /// </summary>
    private void Environment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
    {
        OnPropertyChanged(nameof(LeftProgramEnvironmentName));
        OnPropertyChanged(nameof(RightProgramEnvironmentName));
        OnPropertyChanged(nameof(ProgramEnvironmentName));
        OnPropertyChanged(nameof(ProgramEnvironmentNamesAreMixed));

        OnPropertyChanged(nameof(IsRightProgramTelephone));
        OnPropertyChanged(nameof(IsLeftProgramTelephone));
        OnPropertyChanged(nameof(IsLeftEnabled));
        OnPropertyChanged(nameof(IsRightEnabled));
    }

    private void UpdateProgramToolTip()
    {
        // The displayed program number is one-based: preset index 2 gives "3", and a null index
        // gives "1".
        string index = ((_indicatorAttributes.PresetIndex ?? 0) + 1).ToString(CultureInfo.CurrentCulture);
        string title = UITranslator.GetFormattedString(ProFitStringKeys.MECO_SENSE_PROGRAM_TOOL_TIP, index);
        // Stores the current left and right environment names and side so the tooltip matches the
        // latest state.
        BinauralToolTip.TextPair = new Pair<string>(LeftProgramEnvironmentName, RightProgramEnvironmentName);
        BinauralToolTip.CurrentSide = CurrentSide;
        BinauralToolTip.Title = title;
    }
}
