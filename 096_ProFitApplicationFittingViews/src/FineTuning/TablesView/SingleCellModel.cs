/*
 * Holds one fine tuning cell's curve level, frequency, value and OCL+ flag, and raises
 * ValueChanged whenever the value or the OCL+ flag actually changes.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.TableView;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    public class SingleCellModel : IFrequencyAndValue
    {
        private double _value;
        private bool _inOclPlusRange;

        public event System.EventHandler ValueChanged;

        public SingleCellModel(CurveInputLevel curveInputLevel, int frequency)
        {
            CurveInputLevel = curveInputLevel;
            Frequency = frequency;
        }

        public CurveInputLevel CurveInputLevel { get; }
        public int Frequency { get; }

        public double Value
        {
            get { return _value; }
            set
            {
                // Equal values are ignored using double.Equals, so assigning the same number
                // again, even NaN, raises nothing.
                if (_value.Equals(value))
                {
                    return;
                }

                _value = value;
                OnValueChanged();
            }
        }

        public bool InOclPlusRange
        {
            get { return _inOclPlusRange; }
            set
            {
                // The OCL+ flag shares the ValueChanged event, so listeners refresh the value and
                // the OCL+ state together.
                bool notify = (_inOclPlusRange != value);

                _inOclPlusRange = value;

                if (notify)
                    OnValueChanged();
            }
        }

        private void OnValueChanged()
        {
            ValueChanged?.Invoke(this, new System.EventArgs());
        }
    }
}
