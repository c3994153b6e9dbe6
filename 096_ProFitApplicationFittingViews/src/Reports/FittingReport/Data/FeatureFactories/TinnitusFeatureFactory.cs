/*
 * Produces the tinnitus section of the fitting report from a fitting instrument. The instrument's
 * tinnitus manager decides whether the section exists at all, and its virtual hearing aid's
 * tinnitus feature supplies one stimulus label per non-custom preset. The labels form a single
 * stimulus sub-feature under a translated tinnitus title.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers.Tinnitus;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System.Collections.Generic;
using System.Linq;
using static ProFitStringEnums.ProFitStringKeys;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public class TinnitusFeatureFactory : FittingReportFeatureFactory
    {
        private readonly IVirtualHearingAid          _vha;
        private readonly ITinnitusSideManager _tinnitusSideManager;

        /// <summary>
        /// Both collaborators are taken from the instrument once, at construction, and Create reads
        /// these saved references.
        /// </summary>
        public TinnitusFeatureFactory(IFittingInstrument fittingInstrument)
        {
            _vha = fittingInstrument.VirtualHearingAid;
            _tinnitusSideManager = fittingInstrument.TinnitusManager;
        }
        
        public override FittingReportFeature Create()
        {
            // Support is checked first; when it is false, no feature is built and the caller gets
            // null.
            if (!_tinnitusSideManager.IsTinnitusSupported)
                return null;
            
            var tinnitusFeature = _vha?.GetComponent<ITinnitusFeature>();
            // Custom presets are skipped, as in the frequency lowering factory, and the remaining
            // labels follow FeaturePresets order.
            List<StringValue> stimulusValues = tinnitusFeature.FeaturePresets
                                                              .Where(preset => !_vha.IsCustomPreset(preset.PresetIndex))
                                                              .Select(preset =>
                                                                      {
                                                                          // A disabled preset shows the not-available value
                                                                          // here, whereas the frequency lowering factory uses
                                                                          // the false value for the same case.
                                                                          if (!_vha.IsPresetEnabled(preset.PresetIndex))
                                                                              return new StringValue { Value = NotAvailableStringValue };

                                                                          string stimulus = NotAvailableStringValue;
                                                                          // The pattern also fails for a null preset or a null
                                                                          // TinnitusStimulusMode, which leaves the
                                                                          // not-available value; otherwise the label for the
                                                                          // mode's current position is shown.
                                                                          if (preset is { TinnitusStimulusMode.Enabled: true })
                                                                              stimulus = preset.TinnitusStimulusMode.GetCatLabelForCurrentPosition();
                                                                          return new StringValue { Value = stimulus };
                                                                      })
                                                              .ToList();

            List<FittingReportSubFeature> tinnitusSubFeatures = new()
                                                                {
                                                                    new FittingReportSubFeature
                                                                    {
                                                                        SubFeatureName = UITranslator.GetString(FittingReport_Tinnitus_Stimulus),
                                                                        SubFeatureType = FittingReportSubFeatureType.TinnitusStimulus,
                                                                        Values         = stimulusValues
                                                                    },
                                                                };

            // The feature name reuses the tinnitus page title key rather than a FittingReport key.
            return new FittingReportFeature
                   {
                       FeatureName = UITranslator.GetString(Tinnitus_EvenuMultiPage_Title),
                       SubFeatures = tinnitusSubFeatures
                   };
        }
    }
}
