/*
 * Indicator view model for groups with paired events (volume control, balance, tinnitus), where
 * each increase event travels with its matching decrease event. The constructor resolves the pair
 * from the group. RefreshDemoPlayCommands registers push-to-test and speaker commands for the
 * model's attributes, plus an extra push-to-test command for the decrease.
 * RefreshIndividualIndicators then reads those commands and builds one MultiIndicatorViewModel for
 * the increase entry. Pushing an increase starts its tones and hooks a one-shot completion
 * handler, which then pushes the decrease, so the two play back to back.
 */
using System.Collections.Generic;

using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

using Zenrovio.Shared.Framework.MVVM;

using PRINOZO.VirtualFitting.Features.Indicators;

namespace ProFit.Application.FittingViews.Indicators;

public class VolumeControlIndicatorViewModel : CompositeMultiIndicatorViewModel
{
    /// <summary>
    /// Attributes for the paired decrease event, built in the constructor and shared by its
    /// push-to-test command, speaker playback and the follow-up play after an increase.
    /// </summary>
    private IndicatorAttributes _decreaseIndicatorAttributes;
    /// <summary>
    /// The increase/decrease pair shown together on one composite control, set from the group at
    /// construction and re-derived from the model if either is null.
    /// </summary>
    private IndicatorEvent _decreaseIndicator;
    private IndicatorEvent _increaseIndicator;

    public override bool ShowEnabledCheckboxesOnIndividualItems => true;

    public VolumeControlIndicatorViewModel(CompositeIndicatorModel model, IGenerateToneSequenceProvider generateToneSequenceProvider, IMediaPlayerService mediaPlayerService, IFittingViewModelContext context, IndicatorGroup indicatorGroup)
        : base(model, generateToneSequenceProvider, mediaPlayerService, context)
    {
        // The group picks the pair. For example, IndicatorGroup.Balance gives BalanceIncrease, and
        // that gives BalanceDecrease; the decrease attributes are then built from the result.
        PopulateIncreaseDecreaseIndicators(GetIncreaseIndicator(indicatorGroup));
        _decreaseIndicatorAttributes = IndicatorAttributes.CreateNonProgramIndicatorAttributes(_decreaseIndicator);
    }

    protected override void RefreshIndividualIndicators()
    {
        // The old view models are unhooked before rebuilding, so discarded ones stop raising
        // IndicatorPropertyChanged on this instance.
        IndividualIndicators?.ForEach(indicator => indicator.PropertyChanged -= IndicatorPropertyChanged);

        List<IndividualIndicatorViewModel> individualIndicators = new();
        foreach (IndicatorAttributes attributes in _model.IndicatorAttributes)
        {
            // These lookups expect RefreshDemoPlayCommands to have already registered commands for
            // every model attribute.
            DelegateCommand pushToTestCommand = PushToTestCommands[attributes].Command;
            DelegateCommand playThroughSpeakersCommand = PlayThroughSpeakersCommands[attributes].Command;

            IndividualIndicatorViewModel viewModel;
            if (attributes.IndicatorEvent.IsIncreaseIndicator)
            {
                // Update/Create the matching _decreaseIndicator if one doesn't already exist for this increase indicator
                // The increase and decrease indicators will be on the same individual indicator control/model, so we only need to create this once
                if (_increaseIndicator == null || _decreaseIndicator == null)
                {
                    PopulateIncreaseDecreaseIndicators(attributes.IndicatorEvent);
                }
                List<IndicatorEvent> indicators = new() { _increaseIndicator!, _decreaseIndicator! };
                viewModel = new MultiIndicatorViewModel(ViewModelContext,
                                                        attributes,
                                                        _model,
                                                        pushToTestCommand,
                                                        playThroughSpeakersCommand,
                                                        _generateToneSequences,
                                                        indicators);
            }
            else
            {
                viewModel = new IndividualIndicatorViewModel(ViewModelContext, attributes, _model, pushToTestCommand, playThroughSpeakersCommand, _generateToneSequences);
            }
            viewModel.PropertyChanged += IndicatorPropertyChanged;
            individualIndicators.Add(viewModel);

        }
        // The backing list is replaced in one assignment, after every new view model has been
        // subscribed.
        _individualIndicators = individualIndicators;
    }

    protected override void RefreshDemoPlayCommands()
    {
        // Clearing first lets each refresh rebuild the commands from the current model attributes
        // alone.
        PushToTestCommands.Clear();
        foreach (IndicatorAttributes attributes in _model.IndicatorAttributes)
        {
            // Each lambda captures its own foreach iteration's attributes, so every command acts
            // on its own indicator.
            DelegateCommand pushToTestCommand = new(parameter => ExecutePushToTest(attributes), parameter => CanExecutePushToTest(attributes));
            CommandWithName pushToTestCommandAndName = new(attributes.Label, attributes.IndicatorEvent.ToString(), pushToTestCommand);
            PushToTestCommands.Add(attributes, pushToTestCommandAndName);

            if (attributes.IndicatorEvent.IsIncreaseIndicator)
            {
                // The ??= operator keeps the attributes made in the constructor; the field is
                // rebuilt from this increase event's pair only when it is null.
                _decreaseIndicatorAttributes ??= IndicatorAttributes.CreateNonProgramIndicatorAttributes(GetDecreaseIndicator(attributes.IndicatorEvent));

                // The decrease gets its own push-to-test command keyed by its attributes, although
                // those attributes are not in the model's list. No speaker command is added for it
                // below.
                DelegateCommand decreasePushToTestCommand = new(parameter => ExecutePushToTest(_decreaseIndicatorAttributes), parameter => CanExecutePushToTest(_decreaseIndicatorAttributes));
                CommandWithName increasePushToTestCommandAndName = new(_decreaseIndicatorAttributes.Label, _decreaseIndicatorAttributes.IndicatorEvent.ToString(), decreasePushToTestCommand);
                PushToTestCommands.Add(_decreaseIndicatorAttributes, increasePushToTestCommandAndName);
            }
        }

        PlayThroughSpeakersCommands.Clear();
        foreach (IndicatorAttributes attributes in _model.IndicatorAttributes)
        {
            DelegateCommand playThroughSpeakerCommand = new(parameter => ExecutePlayThroughSpeakers(attributes), parameter => CanExecutePlayThroughSpeakers(attributes));
            CommandWithName playThroughSpeakerCommandAndName = new(attributes.Label, attributes.IndicatorEvent.ToString(), playThroughSpeakerCommand);
            PlayThroughSpeakersCommands.Add(attributes, playThroughSpeakerCommandAndName);
        }
    }

    protected override void ExecutePlayThroughSpeakers(IndicatorAttributes attributes)
    {
        base.ExecutePlayThroughSpeakers(attributes);

        // The Decrease indicator is tied to the Increse indicator, so play the decrease indicator along with the increase indicator
        if (attributes.IndicatorEvent.IsIncreaseIndicator)
        {
            base.ExecutePlayThroughSpeakers(_decreaseIndicatorAttributes);
        }
    }

    protected override void ExecutePushToTest(IndicatorAttributes attributes)
    {
        // The side helper collects each side whose indicator is enabled and switched on, and the
        // generator then starts on that combined set.
        SideHelper sideHolder = new();
        string indicatorName = string.Empty;
        foreach (PRINOZO.Common.ComponentFramework.Data.Side currentSide in CurrentSide.GetSingleDormerex2SideIterator())
        {
            IIndicator? indicator = GetIndicator(attributes, currentSide, false);
            // Both the enabled flag and its position must be true, and a null indicator skips the
            // side. The tracked name is the one from the last matching side.
            if (indicator?.Enabled.Enabled == true && indicator.Enabled.Position == true)
            {
                indicatorName = DetermineIndicatorAccessGroupName(currentSide, indicator);
                _generateToneSequences.SetIndicatorGroupName(currentSide, indicatorName);
                _generateToneSequences.SetIsVoice(currentSide, indicator.IndicatorStyle.Position == IndicatorStyle.Speech);
                sideHolder.Add(currentSide);
            }
        }

        // We want to play the decrease indicator after the increase indiciator has finished playing.  The decrease indicator is tied to the increase indicator, so when we hit the increase indicator we play the increase + decrease
        if (attributes.IndicatorEvent.IsIncreaseIndicator)
        {
            // The handler is subscribed before Begin so this play's completion is caught. It
            // removes itself on its first call, so each increase play chains exactly one decrease
            // play.
            _generateToneSequences.ToneSequenceGenerator.FeatureCommandCompleted += VolumeControlStepsIndicator_IncreaseDemoPlayed;
        }
        _generateToneSequences.ToneSequenceGenerator.Begin(sideHolder.Side);

        // Fire the CanExecute change to disable the check box until this indicator has finished playing
        PushToTestCommands[attributes].Command.FireCanExecuteChanged();

        // indicatorName stays empty when no side matched.
        ProFit.DataTracking.TrackData.TrackIndicatorScreenAction("Indicator Tone Played", indicatorName);
    }

    /// <summary>
    /// The handler unsubscribes first, then re-enters the push-to-test path for the decrease, which
    /// gathers the enabled sides again for that event.
    /// </summary>
    private void VolumeControlStepsIndicator_IncreaseDemoPlayed(object? sender, FeatureCommandCompletedEventArgs e)
    {
        _generateToneSequences.ToneSequenceGenerator.FeatureCommandCompleted -= VolumeControlStepsIndicator_IncreaseDemoPlayed;
        ExecutePushToTest(_decreaseIndicatorAttributes);
    }

    /// <summary>
    /// Any group other than these three gives null.
    /// </summary>
    private IndicatorEvent? GetIncreaseIndicator(IndicatorGroup indicatorGroup)
    {
        return indicatorGroup switch
        {
            IndicatorGroup.VolumeControl => IndicatorEvent.VCIncrease,
            IndicatorGroup.Balance => IndicatorEvent.BalanceIncrease,
            IndicatorGroup.Tinnitus => IndicatorEvent.TinnitusIncrease,
            _ => null,
        };
    }

    /// <summary>
    /// This is the inverse of the increase lookup above; any other event gives null, which leaves
    /// the decrease partner unset.
    /// </summary>
    private IndicatorEvent? GetDecreaseIndicator(IndicatorEvent increaseIndicator)
    {
        if (increaseIndicator == IndicatorEvent.VCIncrease)
        {
            return IndicatorEvent.VCDecrease;
        }
        if (increaseIndicator == IndicatorEvent.BalanceIncrease)
        {
            return IndicatorEvent.BalanceDecrease;
        }
        if (increaseIndicator == IndicatorEvent.TinnitusIncrease)
        {
            return IndicatorEvent.TinnitusDecrease;
        }
        return null;
    }

    /// <summary>
    /// Both halves are set together so they always come from the same increase event.
    /// </summary>
    private void PopulateIncreaseDecreaseIndicators(IndicatorEvent increaseIndicator)
    {
        _increaseIndicator = increaseIndicator;
        _decreaseIndicator = GetDecreaseIndicator(increaseIndicator);
    }
}
