/*
 * Keeps the None speech language selectable unless fall detection or manual emergency management
 * is on and a real language is selected; in that case None is disabled so it cannot be chosen. A
 * feature whose enabled adjustment is null counts as off. When None is the current position, it
 * stays enabled even with an emergency feature on, so the current position never becomes a
 * disabled entry.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.EmergencyManagement;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    /// <summary>
    /// To be applied when auto alert is deserialized, or when feature emergency management changes.
    /// </summary>
    public class UpdateAvailableLanguagesRule
    {
        private readonly IEmergencyManagementFeature _emergencyManagementFeature;
        private readonly IAdjustment<IndicatorSpeechLanguage> _languageAdjustment;

        public UpdateAvailableLanguagesRule(
            IEmergencyManagementFeature emergencyManagementFeature,
            IAdjustment<IndicatorSpeechLanguage> languageAdjustment)
        {
            _emergencyManagementFeature = emergencyManagementFeature.ThrowIfNull(nameof(emergencyManagementFeature));
            _languageAdjustment = languageAdjustment.ThrowIfNull(nameof(languageAdjustment));
        }

        public void Apply()
        {
            if ((_emergencyManagementFeature.IsFallDetectionEnabled?.Position ?? false) ||
                (_emergencyManagementFeature.IsManualEmergencyManagementEnabled?.Position ?? false))
            {
                // Returning here skips the final line, leaving None disabled.
                if (_languageAdjustment.Position != IndicatorSpeechLanguage.None)
                {
                    _languageAdjustment.PositionMap[IndicatorSpeechLanguage.None].Enabled = false;
                    return;
                }
            }

            _languageAdjustment.PositionMap[IndicatorSpeechLanguage.None].Enabled = true;
        }
    }
}
