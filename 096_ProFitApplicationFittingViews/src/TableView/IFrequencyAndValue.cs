/*
 * A table cell's fixed frequency, with a value that can be changed.
 */
namespace ProFit.Application.FittingViews.TableView
{
    public interface IFrequencyAndValue
    {
        double Value { get; set; }
        int Frequency { get; }
    }
}
