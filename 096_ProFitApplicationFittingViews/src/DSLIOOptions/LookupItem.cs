/*
 * One selectable table entry: display Text, either a Value of type T or an auto-REM flag, and the
 * SpectrumModel holding its data. ToString returns Text for display.
 */
namespace ProFit.Application.FittingViews.DSLIOOptions
{
    public class LookupItem<T>
    {
        public LookupItem(string text, T value, SpectrumModel spectrumModel)
        {
            SpectrumModel = spectrumModel;
            Text = text;
            Value = value;
            IsAutoREM = false;
        }
        /// <summary>
        /// Auto-REM entries leave Value at default(T).
        /// </summary>
        public LookupItem(string text, bool isAutoREM, SpectrumModel spectrumModel)
        {
            SpectrumModel = spectrumModel;
            Text = text;
            IsAutoREM = isAutoREM;
        }
        public SpectrumModel SpectrumModel { get; set; }

        public override string ToString()
        {
            return Text;
        }

        public bool IsAutoREM { get; set; }

        public T Value { get; set; }

        public string Text { get; set; }

        public bool Matches(LookupItem<T> v)
        {
            // Two items match only when IsAutoREM agrees and their Values are equal, so entries
            // from separate lists can be paired.
            return v.IsAutoREM == IsAutoREM ? v.Value.Equals(Value) : false;
        }
    }
}
