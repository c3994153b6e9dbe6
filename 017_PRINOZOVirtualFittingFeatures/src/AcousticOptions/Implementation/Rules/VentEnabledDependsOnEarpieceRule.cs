/*
 * Ties the vent adjustment to the earpiece: an earpiece at Earbud disables the vent, and any other
 * earpiece enables it. Outside deserialization, enabling also runs the audiogram vent rule. That
 * rule sets the vent from the audiogram for the fitted side when the vent map has more than one
 * position.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.Rules
{
    public class VentEnabledDependsOnEarpieceRule : IAdjustmentPositionDependencyRule<Earpiece, ModelingVent>
    {
        private readonly VentPositionDependsOnAudiogramRule _ventPositionDependsOnAudiogramRule;

        public VentEnabledDependsOnEarpieceRule(VentPositionDependsOnAudiogramRule ventPositionDependsOnAudiogramRule)
        {
            _ventPositionDependsOnAudiogramRule = ventPositionDependsOnAudiogramRule.ThrowIfNull(nameof(ventPositionDependsOnAudiogramRule));
        }

        public void Apply(IReadOnlyAdjustment<Earpiece> changingAdjustment, PositionChangedEventArgs<Earpiece> positionChangeInfo, IAdjustment<ModelingVent> affectedAdjustment)
        {
            var earpieceAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var ventAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (earpieceAdjustment.Position == Earpiece.Earbud)
            {
                // The vent is only disabled here; its position is left unchanged.
                ventAdjustment.Enabled = false;
            }
            else
            {
                ventAdjustment.Enabled = true;

                //The vent is disabled prior to deserialization so we cannot apply the rule here but it will be applied at the time it is enabled during deserialzation.
                if (!positionChangeInfo.IsDeserializing)
                {
                    // isDeserializing is always false at this point, so the audiogram rule always
                    // reaches its vent update.
                    _ventPositionDependsOnAudiogramRule.Apply(ventAdjustment, positionChangeInfo.IsDeserializing);
                }
            }
        }
    }
}
