/*
 * Provides sample gain adaptation data so the gain adaptation page can be previewed without a
 * device. The constructor builds two groups, one for each memory; each group is a
 * GainAdaptationValuesGroupViewModel holding GridVector rows. Every group starts with a header row
 * containing the memory name and five frequency titles, followed by any data rows. The second
 * group has no data row and carries AlternativeText instead.
 */
using System.Collections.Generic;
using ProFit.Application.FittingViews.Reports.FittingReport.Data;

namespace ProFit.Application.FittingViews.Reports.DataLog
{
    public class DataLogReportGainAdaptationDesignTimeViewModel : IDataLogReportGainAdaptationViewModel
    {
        public string Header => "Right Ear";

        public System.Collections.ObjectModel.ObservableCollection<GainAdaptationValuesGroupViewModel>
            GainAdaptationLevels { get; }

        public DataLogReportGainAdaptationDesignTimeViewModel()
        {
            var gainAdaptationLevels = new System.Collections.ObjectModel.ObservableCollection<GainAdaptationValuesGroupViewModel>();
            // One frequency list feeds both header rows, so every group gets the same five columns
            // after its label cell.
            var gainAdaptationFrequencies = new List<string>
            {
                ".15K",
                ".5k",
                ".75k",
                "1.1k",
                "1.4k"
            };
            var noiseGainAdaptationViewModel = new GainAdaptationValuesGroupViewModel();
            var noiseGainAdaptationHeader = new GridVector();
            // Values is appended to directly, so a new GridVector must already hold a list; the
            // label cell goes first, which puts the frequency titles at indexes 1 to 5.
            noiseGainAdaptationHeader.Values.Add(new GridVectorItem { Value = "1 - *Normal", IsHeader = true });
            foreach (var frequency in gainAdaptationFrequencies)
            {
                noiseGainAdaptationHeader.Values.Add(new GridVectorItem { Value = frequency, IsHeader = true });
            }

            noiseGainAdaptationViewModel.Values.Add(noiseGainAdaptationHeader);

            // One labelled row: the Quiet cell sits at index 0, followed by five gain values, -3,
            // -3, -2, -2 and -2, that match the five frequency columns.
            var noiseGainAdaptationValuesNormal = new GridVector();
            noiseGainAdaptationValuesNormal.Values.Add(new GridVectorItem {Value = "Quiet", IsHeader = true});
            noiseGainAdaptationValuesNormal.Values.Add(new GridVectorItem {Value = "-3"});
            noiseGainAdaptationValuesNormal.Values.Add(new GridVectorItem {Value = "-3"});
            noiseGainAdaptationValuesNormal.Values.Add(new GridVectorItem {Value = "-2"});
            noiseGainAdaptationValuesNormal.Values.Add(new GridVectorItem {Value = "-2"});
            noiseGainAdaptationValuesNormal.Values.Add(new GridVectorItem {Value = "-2"});
            
            noiseGainAdaptationViewModel.Values.Add(noiseGainAdaptationValuesNormal);
            gainAdaptationLevels.Add(noiseGainAdaptationViewModel);

            var musicGainAdaptationViewModel = new GainAdaptationValuesGroupViewModel();
            var musicGainAdaptationHeader = new GridVector();
            musicGainAdaptationHeader.Values.Add(new GridVectorItem { Value = "2 - Music", IsHeader = true });
            foreach (var frequency in gainAdaptationFrequencies)
            {
                musicGainAdaptationHeader.Values.Add(new GridVectorItem { Value = frequency, IsHeader = true });
            }

            musicGainAdaptationViewModel.Values.Add(musicGainAdaptationHeader);
            // This group gets only its header row; AlternativeText carries the message shown in
            // place of values.
            musicGainAdaptationViewModel.AlternativeText = "No Gain Adaptation for this memory type";
            gainAdaptationLevels.Add(musicGainAdaptationViewModel);
            // The property is set once, after both groups are in the collection.
            GainAdaptationLevels = gainAdaptationLevels;
        }
    }
}
