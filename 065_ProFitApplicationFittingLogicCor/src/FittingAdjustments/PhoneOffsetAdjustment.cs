/*
 * Exposes a preset's environment selection as a phone offset adjustment that only reports a
 * position while the preset's environment is Phone or PhoneVoIP. Instances come from Create, which
 * refreshes the adjustment once before returning it. When inactive, the getter returns null. Every
 * write goes through the base setter inside a binaural event transaction on the fitting data
 * manager.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public class PhoneOffsetAdjustment : PresetEnvironmentAdjustment
    {
        /// <summary>
        /// Create the adjustment with the correct filter.
        /// </summary>
        public static PhoneOffsetAdjustment Create(IFittingInstrument fittingInstrument, IAdjustment<EnvironmentName> adj, int memoryIndex, PresetAdjustmentFilter filter)
        {
            // The constructor is private, so Create is the only way in. The refresh runs before
            // the caller sees the object, so the active flag matches the preset rather than its
            // initial value.
            var newAdjustment = new PhoneOffsetAdjustment(fittingInstrument, adj, memoryIndex, filter);
            newAdjustment.RefreshAdjustment();
            return newAdjustment;
        }
        
        /// <summary>
        /// Starts true and stays true until the first refresh compares it with the preset's
        /// environment type.
        /// </summary>
        private bool _isAdjustmentActive = true;

        private PhoneOffsetAdjustment(IFittingInstrument fittingInstrument, IAdjustment<EnvironmentName> adj, int memoryIndex, PresetAdjustmentFilter filter)
            : base(fittingInstrument, adj, memoryIndex, filter, false)
        {
        }
        
        public override EnvironmentName Position
        {
            get
            {
                // A null position tells callers that the preset is not a phone environment,
                // whatever the base adjustment holds.
                if (!_isAdjustmentActive)
                {
                    return null;
                }
                return base.Position;
            }
            set
            {
                // The base setter runs inside a binaural event transaction, and the transaction is
                // disposed as soon as the assignment finishes.
                using (FI.FittingDataManager.CreateBinauralEventTransaction())
                {
                    base.Position = value;
                }
            }
        }

        protected override void RefreshAdjustment()
        {
            base.RefreshAdjustment();

            var newAdjustmentActive = false;
            var presetEnv = PresetUtils.GetPresetEnvironment(FI.VirtualHearingAid, PresetIndex);
            // Only Phone and PhoneVoIP make the adjustment active; any other environment type
            // leaves the flag false.
            if (presetEnv.EnvironmentType == EnvironmentType.Phone || presetEnv.EnvironmentType == EnvironmentType.PhoneVoIP)
            {
                newAdjustmentActive = true;
            }
            if (_isAdjustmentActive != newAdjustmentActive)
            {
                _isAdjustmentActive = newAdjustmentActive;
            }
        }
    }
}
