/*
 * One frequency cell of a spectrum table that keeps the typed text (InputValue) and its parsed
 * integer (Value) together. Text that parses as an int sets both. Anything else is stripped to
 * digits and kept as text only, with no number. The dirty tracker watches the text.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System.Globalization;
using System.Text;

namespace ProFit.Application.FittingViews.DSLIOOptions
{
    public class SpectrumValue : PropertyChangedViewModel
    {
        private int _frequency;
        private string _inputValue;
        private int? _value;

        public IDirtyValueTracker DirtyValueTracker { get; set; }

        public SpectrumValue()
        {
            // Null text reads as empty, so null and "" count as the same value.
            DirtyValueTracker = new DirtyValueTracker<string>(() => InputValue ?? string.Empty);
        }
       
        public int Frequency
        {
            get => _frequency;
            set => SetProperty(ref _frequency, value, "Frequency");
        }

        public string InputValue
        {
            get => _inputValue;
            set
            {
                int outTestNumber;
                if (int.TryParse(value, out outTestNumber))
                {                    
                    _value = outTestNumber;
                    SetProperty(ref _inputValue, value, "InputValue");
                    return;
                }

                // If the value is not an int type, try to clean the number.
                value = CleanNumber(value);

                // The value is not a valid number; clear the numeric value.
                SetProperty(ref _inputValue, value, "InputValue");
                // Example: "12a" fails to parse, is stored as "12" and leaves Value null; a number
                // too large for int ends the same way.
                _value = null;
            }
        }

        private static string CleanNumber(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return string.Empty;
            }

            var cleanedNumber = new StringBuilder(number.Length);
            for (var i = 0; i < number.Length; i++)
            {
                // char.IsNumber also accepts Unicode numeric characters beyond 0–9; a '-' is kept
                // only in first position.
                if (char.IsNumber(number[i]) || (i == 0 && number[i] == '-'))
                {
                    cleanedNumber.Append(number[i]);
                }
            }

            return cleanedNumber.ToString();
        }


        public int? Value
        {
            get => _value;
            set
            {
                // Writes both fields directly without SetProperty; null makes the text empty.
                _inputValue = !value.HasValue ? string.Empty : value.Value.ToString(CultureInfo.CurrentCulture);
                _value = value;
            }
        }
    }
}
