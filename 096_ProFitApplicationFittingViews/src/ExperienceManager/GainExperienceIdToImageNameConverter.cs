/*
 * One-way value converter that turns an experience level's name into a relative image path for
 * that level's graph.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using PRINOZO.VirtualFitting.Features.GainAcclimation;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    public class GainExperienceIdToImageNameConverter : IValueConverter
    {
        /// <summary>
        /// Keyed by level Name, so the bound value's ToString must produce that name. Unknown and
        /// any other levels have no entry.
        /// </summary>
        private readonly Dictionary<string, string> suffixes = new Dictionary<string, string>
        {
            { GainExperience.Novice.Name, "1" },
            { GainExperience.Familiar.Name, "2" },
            { GainExperience.Experienced.Name, "3" },
            { GainExperience.ExtraGain.Name, "4" }
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // For example, Familiar gives suffix 2 and the path Images\ExpLev_graph2.png.
                var rootImageName = "Images\\ExpLev_graph{0}.png";

                // A null value, or a name missing from the dictionary, throws, and the catch below
                // turns that into a null result.
                var id = value.ToString();

                return
                    string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        rootImageName,
                        suffixes[id]);

            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
