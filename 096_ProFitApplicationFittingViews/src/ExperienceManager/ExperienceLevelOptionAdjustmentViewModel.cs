using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Controls.General.WPF;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// Specialized view model for experience level choice which can show "off" when Automatic Acclimation is on.
    /// </summary>
    public class ExperienceLevelOptionAdjustmentViewModel : OptionAdjustmentViewModel<GainExperience>
    {
        public ExperienceLevelOptionAdjustmentViewModel(OptionAdjustmentMediator<GainExperience> mediator,
                                            FittingSide side,
                                            PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment<GainExperience> adjustment,
                                            ToolTipSource toolTipSource,
                                            Func<IEnumerable<NGIOptionAdjustmentChoice<GainExperience>>, IEnumerable<NGIOptionAdjustmentChoice<GainExperience>>> sortChoices)
            : base(mediator, side, adjustment, toolTipSource, sortChoices)
        {
        }

        /// <summary>
        /// Runs after the base rebuild so these overrides win. The Experienced choice is enabled
        /// only when the mediator allows it; the cast assumes the mediator is always an
        /// ExperienceLevelOptionAdjustmentMediator, or it fails with a null reference.
        /// </summary>
        public override void RefreshAvailableChoices(bool forceChoiceRecreation)
        {
            base.RefreshAvailableChoices(forceChoiceRecreation);
            var mediator = _Mediator as ExperienceLevelOptionAdjustmentMediator;
            // force buttons on when autoacc is on.
            foreach (OptionAdjustmentChoice<GainExperience> item in AvailableChoices)
            {
                if (item.Position == GainExperience.Experienced)
                {
                    item.IsEnabled = mediator.EnableThreeEvenIfAutoAccIsOn;
                }
            }
            // force buttons off when autoacc is on.
            this.IsEnabled = false;
            // set one of them on in case it comes in unknown for whatever reason.
            if (this.SelectedChoice == null)
            {
                var firstItem = AvailableChoices.FirstOrDefault(x => x.Position == GainExperience.Experienced);
                if (firstItem != null)
                    (firstItem as OptionAdjustmentChoice<GainExperience>).SetSelectedWithoutMediator(true);
            }
        }
    }
}
