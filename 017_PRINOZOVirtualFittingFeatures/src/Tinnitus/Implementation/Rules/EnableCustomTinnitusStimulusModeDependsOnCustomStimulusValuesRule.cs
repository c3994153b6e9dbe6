/*
 * Keeps the Custom position of the stimulus-mode adjustment enabled only when the custom stimulus
 * sub-feature reports that its wizard has run and that its values are valid. The constructor
 * subscribes Apply to three change events on the sub-feature and to position changes on the
 * adjustment, so the rule re-evaluates itself. Apply can also be called directly. Custom is never
 * disabled while it is the current position, so a re-check on leaving Custom catches values that
 * became invalid while it was selected.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using System;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    public class EnableCustomTinnitusStimulusModeDependsOnCustomStimulusValuesRule
    {
        private ITinnitusCustomStimulusSubFeature _customStimulusSubFeature;
        private IAdjustment<TinnitusStimulusMode> _tinnitusStimulusModeAdjustment;

        public EnableCustomTinnitusStimulusModeDependsOnCustomStimulusValuesRule
            (
                ITinnitusCustomStimulusSubFeature customStimulusSubFeature, 
                IAdjustment<TinnitusStimulusMode> tinnitusStimulusModeAdjustment
            )
        {
            _customStimulusSubFeature = customStimulusSubFeature.ThrowIfNull(nameof(customStimulusSubFeature));
            _tinnitusStimulusModeAdjustment = tinnitusStimulusModeAdjustment.ThrowIfNull(nameof(tinnitusStimulusModeAdjustment));
            _customStimulusSubFeature.TinnitusWizardHasBeenRunChanged += CustomStimulusValuesChanged;
            _customStimulusSubFeature.MinimumDetectionLevelsChanged += CustomStimulusValuesChanged;
            _customStimulusSubFeature.MinimumMaskingLevelsChanged += CustomStimulusValuesChanged;
            _tinnitusStimulusModeAdjustment.PositionChanged += TinnitusStimulusModeAdjustment_PositionChanged;
        }

        private void TinnitusStimulusModeAdjustment_PositionChanged(object sender, 
            PositionChangedEventArgs<TinnitusStimulusMode> e)
        {
            // Re-evaluates only when moving away from Custom. While Custom was selected, Apply
            // could not disable it, so leaving it is the first point where it can be turned off.
            if(e.OldPosition == TinnitusStimulusMode.Custom)
            {
                Apply();
            }
        }

        private void CustomStimulusValuesChanged(object sender, EventArgs e)
        {
            Apply();
        }

        public void Apply()
        {
            // The indexing of the map by Custom below needs that position to exist, so maps
            // without it are skipped.
            if (!_tinnitusStimulusModeAdjustment.PositionMap.ContainsPosition(TinnitusStimulusMode.Custom))
            {
                return;
            }

            // Without both level sets there are no valid custom values, so Custom is disabled
            // unless it is the currently selected position.
            if (_customStimulusSubFeature.MinimumDetectionLevels == null ||
                _customStimulusSubFeature.MinimumMaskingLevels == null)
            {
                // Missing level sets force Custom off without checking the wizard flag or value
                // validity.
                if (_tinnitusStimulusModeAdjustment.Position != TinnitusStimulusMode.Custom)
                {
                    _tinnitusStimulusModeAdjustment.PositionMap[TinnitusStimulusMode.Custom].Enabled = false;
                }
                return;
            }

            // Do not disable the currently selected position, because it will cause a silent switch to another mode and make the system confused!
            if (_tinnitusStimulusModeAdjustment.Position != TinnitusStimulusMode.Custom ||
                !_tinnitusStimulusModeAdjustment.PositionMap[TinnitusStimulusMode.Custom].Enabled)
            {
                // Reached unless Custom is both selected and enabled. The flag becomes the
                // wizard-run result AND the validity check, so a selected but disabled Custom can
                // be re-enabled once its values qualify.
                _tinnitusStimulusModeAdjustment.PositionMap[TinnitusStimulusMode.Custom].Enabled = 
                    _customStimulusSubFeature.TinnitusWizardHasBeenRun && 
                    _customStimulusSubFeature.ValuesAreValidForCustomStimulus();
            }
        }
    }
}
