/*
 * Per-side view model for the experience-level option that adjusts its choices after each base
 * refresh. The Experienced choice takes its enabled state from the mediator's
 * EnableThreeEvenIfAutoAccIsOn flag. When no choice is selected, it selects Experienced directly
 * without going through the mediator.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    public class ExperienceManagerOptionAdjustmentViewModel : OptionAdjustmentViewModel<GainExperience>
    {
        public ExperienceManagerOptionAdjustmentViewModel(OptionAdjustmentMediator<GainExperience> mediator,
                                                                  ProFit.Framework.Components.FittingSide side,
                                                                  IAdjustment<GainExperience> adjustment,
                                                                  ToolTipSource toolTipSource,
                                                                  Func<IEnumerable<NGIOptionAdjustmentChoice<GainExperience>>, IEnumerable<NGIOptionAdjustmentChoice<GainExperience>>> sortChoices) : base(mediator, side, adjustment, toolTipSource, sortChoices)
        {
        }

        public override void RefreshAvailableChoices(bool forceChoiceRecreation)
        {
            base.RefreshAvailableChoices(forceChoiceRecreation);
            ExperienceManagerOptionAdjustmentMediator optionAdjMediator = this._Mediator as ExperienceManagerOptionAdjustmentMediator;

            foreach (OptionAdjustmentChoice<GainExperience> choice in this.AvailableChoices)
            {
                if (choice.Position == GainExperience.Experienced)
                {
                    // This replaces whatever enabled state the base refresh gave this choice,
                    // while all other choices keep theirs. With the flag false, as the
                    // radio-button view model passes, Experienced cannot be picked by clicking.
                    choice.IsEnabled = optionAdjMediator.EnableThreeEvenIfAutoAccIsOn;
                }
            }

            // The view model as a whole is left disabled after every refresh, whatever the
            // individual choices' states are.
            IsEnabled = false;

            //Make sense of the control if it somehow gets a null selection at some point.
            if (SelectedChoice == null)
            {
                // If Experienced was filtered out of the available choices, nothing is selected
                // and the selection stays null.
                NGIOptionAdjustmentChoice<GainExperience> switchToExp = AvailableChoices.FirstOrDefault(x => x.Position == GainExperience.Experienced);

                if (switchToExp != null)
                {
                    (switchToExp as OptionAdjustmentChoice<GainExperience>).SetSelectedWithoutMediator(true);
                }
            }
        }
    }
}
