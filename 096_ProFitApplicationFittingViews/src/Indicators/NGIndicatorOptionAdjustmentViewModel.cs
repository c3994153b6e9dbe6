using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingViews.AdjustmentBinding;
using System;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Controls.General.WPF;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary> OptionAdjustmentViewModel specific to Indicator stimulus positions.
    /// Adds support for tags for NoIndicator and empty (text-to-say) stimulus positions.</summary>
    public class NGIndicatorOptionAdjustmentViewModel : OptionAdjustmentViewModel<int>
    {
        /// <summary>
        /// The cast throws if the bound adjustment is not an IndicatorStimulusAdjustment.
        /// </summary>
        private IndicatorStimulusAdjustment StimulusAdjustment => (IndicatorStimulusAdjustment)OptionAdjustment;

        private object _stimulusPositionsLockObject = new object();

        /// <summary>
        /// Construct an IndicatorOptionAdjustmentViewModel which supports special tags on choices
        /// </summary>
        /// <param name="mediator">A mediator providing information about the synced binaural state of this adjustment</param>
        /// <param name="side">Which side the options apply to</param>
        /// <param name="adjustment">The adjustment to bind updates against</param>
        /// <param name="toolTipSource">Binauarlly aware tooltip generation behavior</param>
        /// <param name="sortChoices">A function that sorts the available choices of this adjustment before display</param>
        public NGIndicatorOptionAdjustmentViewModel(
            OptionAdjustmentMediator<int> mediator, FittingSide side, IAdjustment<int> adjustment,
            ToolTipSource toolTipSource, Func<System.Collections.Generic.IEnumerable<NGIOptionAdjustmentChoice<int>>,
                System.Collections.Generic.IEnumerable<NGIOptionAdjustmentChoice<int>>> sortChoices)
            : base(mediator, side, adjustment, toolTipSource, sortChoices, null, true)
        {
            // Kept until Dispose removes it; a list change rebuilds the choices without forcing
            // recreation.
            StimulusAdjustment.PositionListChanged += StimulusAdjustmentOnPositionListChanged;
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            StimulusAdjustment.PositionListChanged -= StimulusAdjustmentOnPositionListChanged;
            base.Dispose();
        }

        /// <inheritdoc/>
        public override void RefreshAvailableChoices(bool forceChoiceRecreation)
        {
            // The base rebuilds the choices first; tags are only added afterwards and only for
            // memory-change indicators.
            base.RefreshAvailableChoices(forceChoiceRecreation);

            if (StimulusAdjustment.Indicator.IndicatorType != IndicatorEvent.MemoryChange)
            {
                return;
            }

            // Tags are written under a lock so two concurrent refreshes cannot mix their lastTag
            // tracking.
            lock (_stimulusPositionsLockObject)
            {
                object lastTag = null;
                foreach (OptionAdjustmentChoice<int> choice in AvailableChoices.OfType<OptionAdjustmentChoice<int>>())
                {
                    // choice.Index must be a valid index into StimulusPositions.
                    var stimPosition = StimulusAdjustment.StimulusPositions[choice.Index];
                    // Pure tones, warble tones and no-indicator positions all share the
                    // unsupported tag.
                    if ((stimPosition.Style?.IsPureTone == true) || stimPosition.Style == IndicatorStyle.WarbleTone || stimPosition.NoIndicator)
                    {
                        choice.Tag = UITranslator.GetString(ProFitStringKeys.IndicatorCompositor_StimulusUnsupportedPrompt);
                    }
                    else if (stimPosition.Phrase?.IsNumeric == true)
                    {
                        choice.Tag = UITranslator.GetString(ProFitStringKeys.IndicatorCompositor_LabelNumericSpeech);
                    }
                    else
                    {
                        choice.Tag = UITranslator.GetString(ProFitStringKeys.IndicatorCompositor_SpeechAlertTone);
                    }

                    // Only the first of each run of equal tags is kept, so the tag works as a
                    // group header; e.g. tags A,A,B become A,null,B. Choices must already be
                    // sorted by group for this to hold.
                    if (choice.Tag.Equals(lastTag))
                    {
                        choice.Tag = null;
                    }
                    else
                    {
                        lastTag = choice.Tag;
                    }
                }
            }
        }

        private void StimulusAdjustmentOnPositionListChanged(object sender, EventArgs eventArgs)
        {
            RefreshAvailableChoices(false);
        }
    }
}
