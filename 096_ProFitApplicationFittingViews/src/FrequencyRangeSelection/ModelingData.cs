/*
 * Holds a numeric value with its display format string and flags. Value, FormatString and
 * IsMemoryEnabled can be set only by the class, while IsMaxedOut and InOCLPlusZone stay publicly
 * settable; InOCLPlusZone defaults to false.
 */
namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
    public class ModelingData
    {
        public ModelingData(double value, bool isMaxedOut, string formatString, bool isMemoryEnabled, bool inOclPlusZone = false)
        {
            Value = value;
            IsMaxedOut = isMaxedOut;
            FormatString = formatString;
            IsMemoryEnabled = isMemoryEnabled;
            InOCLPlusZone = inOclPlusZone;
            
        }

        public double Value { get; private set; }

        public bool IsMaxedOut { get; set; }

        public string FormatString { get; private set; }

        public bool IsMemoryEnabled { get; private set; }

        public bool InOCLPlusZone { get; set; }

    }
}
