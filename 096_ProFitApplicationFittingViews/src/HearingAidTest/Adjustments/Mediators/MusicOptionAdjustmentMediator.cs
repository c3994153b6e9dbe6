/*
 * Labels option position 0 of the music adjustment with the translated custom-value text whenever
 * the side's current preset environment is Music. All other positions and environments use the
 * base mediator's name, and the instrument pair is read only for that preset environment.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Text;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.HearingAidTest.Adjustments.Mediators
{
    public class MusicOptionAdjustmentMediator : OptionAdjustmentMediator<int>
    {
        private readonly IReadOnlyPair<IFittingInstrument> _fittingInstruments;

        public MusicOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, IReadOnlyPair<IFittingInstrument> fittingInstruments, Pair<AdjustmentInfo<int>> optionAdjustmentInfos, IEventTransactionManager eventTransactionManager, CancelPositionChangeFunc<int> cancelPositionChangeFunc = null  )
            : base(applyChangesBinaurally, optionAdjustmentInfos, eventTransactionManager, cancelPositionChangeFunc)
        {
            _fittingInstruments = fittingInstruments;
        }

        internal override string GetMediatedNameFromPosition(FittingSide side, int position)
        {
            if (position == 0)
            {
                // The requested side's current preset index decides which environment is read.
                int presetIndex = _fittingInstruments[side].CurrentPresetIndex;
                EnvironmentName environmentName = _fittingInstruments[side].VirtualHearingAid.GetPresetEnvironment(presetIndex);
                // Unlike the noise-reduction and transients mediators, this check ignores whether
                // the side's option is enabled and never looks at the opposite side or at phone
                // streaming.
                if (environmentName == EnvironmentName.Music)
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Mediated_Value_Custom);
                }
            }
            return base.GetMediatedNameFromPosition(side, position);
        }
    }
}
