using System;
using System.Collections.ObjectModel;
using System.Text;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.TechnicalToolbox.Entity
{
    /// <summary>
    /// An ViewModel that represents a hardware parameter and its value to be displayed on the Parameter Information Tab
    /// </summary>
    public class SsiDisplayParameter : PropertyChangedViewModel
    {
        /// <summary>
        /// Zero-based preset. Null means the parameter is not tied to a preset.
        /// </summary>
        public int? Preset { get; set; }

        public bool IsEditable { get; set; }

        /// <summary>
        /// Identifier is the parameter number
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Description is the parameter name
        /// </summary>
        public string Description { get; set; }

        private object _digitalValue;

        /// <summary>
        /// DigitalValue is the parameter value on the device. It can be a double,
        /// int, enum, or IMultiValue, such as a Piccolo Threshold or MultiTone. All
        /// parameters are first read from the hardware when device communication
        /// is enabled.
        /// </summary>
        /// <remarks>
        /// For child parameters, DigitalValue will be the value for that index.
        /// </remarks>
        public object DigitalValue
        {
            get { return _digitalValue; }
            // The formatted string is re-announced on every set, even when SetProperty finds the
            // value unchanged.
            set { SetProperty(ref _digitalValue, value); OnPropertyChanged(nameof(DigitalValueFormattedString)); }
        }

        /// <summary>
        /// AcousticValue is the parameter value from the acoustic domain.
        /// </summary>
        /// <remarks>
        /// For child parameters, AcousticValue will be the value for that index.
        /// </remarks>
        private object _acousticValue;

        public object AcousticValue
        {
            get { return _acousticValue; }
            // The formatted string is re-announced on every set, even when SetProperty finds the
            // value unchanged.
            set { SetProperty(ref _acousticValue, value); OnPropertyChanged(nameof(AcousticValueFormattedString)); }
        }

        /// <summary>
        /// Gets a value indicating whether child parameters are present.
        /// </summary>
        public bool HasElements
        {
            get { return Elements.Count > 0; }
        }

        public string PresetFormattedString
        {
            get
            {
                // The preset is shown one-based, so preset 0 is shown as "1". Without a preset
                // "N/A" is shown.
                if (!(Preset is null))
                    return FormattableString.Invariant($"{Preset + 1}");
                return "N/A";
            }
        }

        public string MemoryLocation { get; set; }

        /// <summary>
        /// Gets the formatted string to display as the <see cref="DigitalValue"/>.
        /// </summary>
        public string DigitalValueFormattedString
        {
            get
            {
                return FormatValueString(DigitalValue);
            }
        }

        /// <summary>
        /// Gets the formatted string to display as the <see cref="AcousticValue"/>.
        /// </summary>
        public string AcousticValueFormattedString
        {
            get
            {
                return FormatValueString(AcousticValue);
            }
        }

        /// <summary>
        /// Null gives an empty string. A MultiTone gives multiple lines, with one tab-indented line
        /// per frequency. Any other value uses its ToString. The MultiTone lines use invariant
        /// culture.
        /// </summary>
        private string FormatValueString(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (value is MultiTone mt)
            {
                var stringBuilder = new StringBuilder();

                stringBuilder.AppendLine(FormattableString.Invariant($"Level: {mt.Level}"));
                stringBuilder.AppendLine(FormattableString.Invariant($"Frequency Index: {mt.FrequencyIndex}"));
                stringBuilder.AppendLine(FormattableString.Invariant($"Frequencies: "));
                foreach (var f in mt.Frequencies)
                {
                    stringBuilder.AppendLine(FormattableString.Invariant($"\t{f}"));
                }
                return stringBuilder.ToString();
            }

            return value.ToString();
        }

        public ObservableCollection<SsiDisplayParameterElement> Elements { get; } = new ObservableCollection<SsiDisplayParameterElement>();
    }
}
