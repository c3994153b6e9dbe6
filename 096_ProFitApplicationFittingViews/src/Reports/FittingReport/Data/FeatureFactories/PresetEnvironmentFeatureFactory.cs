/*
 * Produces the operating environments section of the fitting report for one side, with a single
 * unnamed sub-feature that lists one label per preset environment of the sound manager view model.
 * Each label uses the side's text from the environment's cell, falling back to the shared text.
 * The preset number goes in front unless the environment is the auto streaming preset.
 */
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public class PresetEnvironmentFeatureFactory : FittingReportFeatureFactory
    {
        private readonly FittingSide _side;
        private readonly SoundManagerViewModel _soundManagerViewModel;

        /// <summary>
        /// The side decides which cell text GetPresetText reads, and the environments are read from
        /// the view model when Create runs, not here.
        /// </summary>
        public PresetEnvironmentFeatureFactory(FittingSide side, SoundManagerViewModel soundManagerViewModel)
        {
            _side                 = side;
            _soundManagerViewModel = soundManagerViewModel;
        }

        public override FittingReportFeature Create()
        {
            // There is one label per environment, in PresetEnvironments order, with nothing
            // filtered out.
            List<StringValue> memoryLabels = _soundManagerViewModel.PresetEnvironments
                                                                   .Select(presetEnvironment =>
                                                                           {
                                                                               string presetText = GetPresetText(presetEnvironment.CellViewModel, _side);
                                                                               string presetLabel;

                                                                               // The auto streaming preset is listed by its text
                                                                               // alone, without an index.
                                                                               if (presetEnvironment.IsAutoStreamingPreset)
                                                                               {
                                                                                    presetLabel = presetText;
                                                                               }
                                                                               else
                                                                               {
                                                                                   // Other presets get the index and text joined by " -
                                                                                   // ", so index 2 with text "Quiet" gives "2 - Quiet".
                                                                                   presetLabel = string.Format(CultureInfo.CurrentCulture, "{0} - {1}", presetEnvironment.PresetIndex, presetText);
                                                                               }

                                                                               return new StringValue { Value = presetLabel };
                                                                           })
                                                                   .ToList();
            List<FittingReportSubFeature> presetEnvironmentSubFeatures = new()
                                                                      {
                                                                          new FittingReportSubFeature
                                                                          {
                                                                              // The single sub-feature gets an empty name rather
                                                                              // than a translated one.
                                                                              SubFeatureName = string.Empty,
                                                                              SubFeatureType = FittingReportSubFeatureType.Memory,
                                                                              Values         = memoryLabels,
                                                                          },
                                                                      };

            return new FittingReportFeature
                   {
                       FeatureName = UITranslator.GetString(FittingReport_Feature_OperatingEnvironments),
                       SubFeatures = presetEnvironmentSubFeatures,
                   };
        }

        /// <summary>
        /// Right reads RightText, and every other side value reads LeftText. If the chosen text is
        /// null, empty or only whitespace, the cell's Text is used instead, which may itself be
        /// empty. For example, the left side with LeftText "" and Text "Music" gives "Music".
        /// </summary>
        private static string GetPresetText(AcousticAnalyzerCellViewModel cellViewModel, FittingSide side)
        {
            string presetText = side == FittingSide.Right ? cellViewModel.RightText : cellViewModel.LeftText;
            if (string.IsNullOrWhiteSpace(presetText))
            {
                presetText = cellViewModel.Text;
            }
            return presetText;
        }
    }
}
