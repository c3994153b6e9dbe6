/*
 * Two bool adjustment proxies over indicator on/off switches. The first labels its positions On
 * and Off and reads as on in the Streaming and PatientConfigured environments, whatever is stored.
 * The second drives a group of indicators from one control and reads back the first indicator's
 * state.
 */
using System.Linq;
using System.Collections.Generic;

using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Indicators
{
    public class IndicatorEnabledAdjustmentProxy : FittingAdjustmentProxy<bool>
    {
        private readonly IEnvironmentsFeaturePreset _environmentsPreset;

        public IndicatorEnabledAdjustmentProxy(IIndicator indicator, IEnvironmentsFeaturePreset environmentsPreset)
            : base(indicator.Enabled)
        {
            _environmentsPreset = environmentsPreset;
            (PositionMapProxy[true] as PositionItemProxy).LabelStringKey = "Adjustment_Common_On";
            (PositionMapProxy[false] as PositionItemProxy).LabelStringKey = "Adjustment_Common_Off";
        }

        public override bool Position
        {
            // The environment check comes first, so in these two environments a stored false is
            // never shown.
            get =>
                _environmentsPreset.Environment.Position == EnvironmentName.Streaming || _environmentsPreset.Environment.Position == EnvironmentName.PatientConfigured
                    ? true
                    : base.Position;
            set => base.Position = value;
        }
    }

    public class MultiIndicatorAdjustmentProxy : FittingAdjustmentProxy<bool>
    {
        private IList<IIndicator> _indicators;

        /// <summary>
        /// The list must hold at least one indicator, because First throws on an empty sequence.
        /// </summary>
        public MultiIndicatorAdjustmentProxy(IList<IIndicator> indicators)
            : base(indicators.First().Enabled)
        {
            _indicators = indicators;
        }

        public override bool Position
        {
            get => base.Position;
            set
            {
                // Every indicator in the list is written before the proxy's own position, so they
                // all end up with the new value.
                _indicators.ForEach(Indicator =>
                {
                    Indicator.Enabled.Position = value;
                });
                base.Position = value;
            }
        }
    }
}
