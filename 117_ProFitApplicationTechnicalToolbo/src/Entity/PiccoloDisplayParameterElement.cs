using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.TechnicalToolbox.Entity
{
    /// <summary>
    /// One indexed child value of a display parameter.
    /// </summary>
    public class PiccoloDisplayParameterElement : PropertyChangedViewModel
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the parameter index.
        /// </summary>
        public int Index { get; set; }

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

        private object _acousticValue;

        /// <summary>
        /// AcousticValue is the parameter value from the acoustic domain.
        /// </summary>
        /// <remarks>
        /// For child parameters, AcousticValue will be the value for that index.
        /// </remarks>
        public object AcousticValue
        {
            get { return _acousticValue; }
            // The formatted string is re-announced on every set, even when SetProperty finds the
            // value unchanged.
            set { SetProperty(ref _acousticValue, value); OnPropertyChanged(nameof(AcousticValueFormattedString)); }
        }

        /// <summary>
        /// Gets the formatted string to display as the <see cref="DigitalValue"/>.
        /// Returns an empty string if the value is null.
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
        /// Returns an empty string if the value is null.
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

        #endregion
    }
}
