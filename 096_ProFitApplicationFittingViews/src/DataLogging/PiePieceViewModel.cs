/*
 * Holds display data for one pie slice: a name, a FormattedMeasurement and two brush key strings.
 * All four are set only in the constructor.
 */
using System;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.DataLogging
{
    public class PiePieceViewModel : BaseNotifyPropertyChanged
    {
        public PiePieceViewModel(String name, FormattedMeasurement measurement, String brushKey, String gradientBrushKey)
        {
            Name = name;
            Measurement = measurement;
            BrushKey = brushKey;
            GradientBrushKey = gradientBrushKey;
        }

        public String Name { get; private set; }
        public FormattedMeasurement Measurement { get; private set; }
        public String BrushKey { get; private set; }
        public String GradientBrushKey { get; private set; }
    }
}
