/*
 * Enables or disables every tinnitus stimulus mode other than Off and Custom on a set of mode
 * adjustments, depending on whether the patient information holds air-conduction thresholds for
 * the hearing aid side. The constructor keeps the adjustments, the side adjustment and the patient
 * feature. Apply looks up the audiogram for the side's current position and then walks each
 * adjustment's ordered positions. When there are no thresholds, those modes are disabled, except
 * the one each adjustment currently has selected. When thresholds exist, they are all enabled
 * again. Calls made while deserializing change nothing.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    public class AvailableTinnitusStimulusModesDependOnAudiogramPresenceRule
    {
        private readonly IReadOnlyList<IAdjustment<TinnitusStimulusMode>> _tinnitusStimulusModeAdjustments;
        private readonly IPatientInformationFeature _patientInformationFeature;
        private readonly IAdjustment<HearingAidSide> _side;


        public AvailableTinnitusStimulusModesDependOnAudiogramPresenceRule(IReadOnlyList<IAdjustment<TinnitusStimulusMode>> tinnitusStimulusModeAdjustments, 
                                                                           IAdjustment<HearingAidSide> side, 
                                                                           IPatientInformationFeature patientInformationFeature)
        { 
            // A null or empty list is rejected here, so Apply always has at least one entry to
            // walk, although single entries may still be null.
            _tinnitusStimulusModeAdjustments = tinnitusStimulusModeAdjustments.ThrowIfNullOrEmpty(nameof(tinnitusStimulusModeAdjustments)).AsReadOnlyList();
            _patientInformationFeature = patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));
            _side = side.ThrowIfNull(nameof(side));
        }

        public void Apply(bool isDeserializing = false)
        {
            // During deserialization the enabled flags are left exactly as they are.
            if (isDeserializing)
                return;
            
            bool hasAudiogram = false;
            
            // Evaluate if there is an audiogram available for this side
            hasAudiogram = _patientInformationFeature?.GetAudiogramForSide(_side.Position.AsEnum())?.AirConductionThresholds != null;  

            // Only Off, and Custom are left enabled in the profile when no Audiogram is available.
            foreach (var tinnitusStimulusMode in _tinnitusStimulusModeAdjustments)
            {
                // Null entries in the list are skipped rather than failing the whole pass.
                if (tinnitusStimulusMode == null)
                    continue;
             
                foreach (var mode in tinnitusStimulusMode?.PositionMap?.OrderedPositions)
                {              
                    if (!(mode == TinnitusStimulusMode.Off || mode == TinnitusStimulusMode.Custom))
                    {
                        if (!hasAudiogram)
                        {
                            // The mode an adjustment currently sits on stays enabled, so its
                            // position never ends up on a disabled entry; only the other modes are
                            // switched off.
                            if (!(tinnitusStimulusMode.Position == mode))                            
                                tinnitusStimulusMode.PositionMap[mode].Enabled = false;                            
                        }
                        else
                        {
                            // Enabling happens on every pass once an audiogram exists, so running
                            // Apply again undoes any disabling done while the audiogram was
                            // missing.
                            tinnitusStimulusMode.PositionMap[mode].Enabled = true;
                        }
                    }
                }
            }
        }
    }
}
