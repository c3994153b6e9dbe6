/*
 * Option view model for preset environment choices. It passes a null preset adjustment and true to
 * the base constructor. Ids are mapped from indices by checking the concrete adjustment type, and
 * every environment position is reported as enabled.
 */
using ProFit.Framework.Components;
using ProFit.Controls.General.WPF;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class PresetEnvironmentOptionAdjustmentViewModel : OptionAdjustmentViewModel<EnvironmentName>
    {
        public PresetEnvironmentOptionAdjustmentViewModel(int presetIndex, OptionAdjustmentMediator<EnvironmentName> mediator, FittingSide side, IAdjustment<EnvironmentName> adjustment, ToolTipSource toolTipSource, Func<IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>>, IEnumerable<NGIOptionAdjustmentChoice<EnvironmentName>>> sortChoices)
            : base(mediator, side, adjustment, toolTipSource, sortChoices, null, true)
        {
        }

        protected override object GetIdFromIndex(int index)
        {
            // A preset-environment adjustment supplies the environment for the index itself.
            if (OptionAdjustment is PresetEnvironmentAdjustment presetAdjustment)
            {
                return presetAdjustment.GetEnvironment(index);
            }
            else if (OptionAdjustment is PhoneSupportAdjustment phoneSupportAdjustment)
            {
                return phoneSupportAdjustment.GetIdFromIndex(index);
            }

            // Any other adjustment type falls back to the base class's index-to-position lookup.
            return base.GetPositionFromIndex(index);
        }

        protected override bool IsPositionEnabled(EnvironmentName position)
        {
            // No environment choice is ever treated as disabled by this class.
            return true;
        }
    }
}
