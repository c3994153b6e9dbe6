/*
 * Presents the device model's read-permission flag as an on/off fitting adjustment for a single
 * instrument. Both the getter and the setter fetch the device model again for the instrument's
 * side through its communication services.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews
{
    public class DeviceReadRuleAdjustment : FittingAdjustmentBase<bool>
    {
        private readonly IFittingInstrument _instrument;

        public DeviceReadRuleAdjustment(IFittingInstrument instrument,
                                        bool[] positions,
                                        ProFitStringKeys[] positionLabels) : base(positions, positionLabels, false) { _instrument = instrument; }

        public override bool Position
        {
            get
            {
                // A missing link anywhere in the chain, or a missing configuration, makes the
                // getter return false.
                var currentConfigurationSettings = this._instrument.CommServices?.CommunicationsManager?.GetDeviceModel(this._instrument.Side);
                return
                    (currentConfigurationSettings?.FittingConfiguration != null
                    && currentConfigurationSettings.FittingConfiguration.AllowedToBeReadByAnyZenrovioInspire);
            }
            set
            {
                // Without a configuration the device is left unchanged, but base.Position is still
                // set, so the stored position can differ from what the getter reports.
                var currentConfigurationSettings = this._instrument.CommServices?.CommunicationsManager?.GetDeviceModel(this._instrument.Side);

                if (currentConfigurationSettings?.FittingConfiguration != null)
                    currentConfigurationSettings.FittingConfiguration.AllowedToBeReadByAnyZenrovioInspire = value;

                base.Position = value;
            }
        }
    }
}
