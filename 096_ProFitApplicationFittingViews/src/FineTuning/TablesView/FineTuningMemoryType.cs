/*
 * Tells whether a fine-tuning table memory is a music memory or not.
 */
namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    public enum FineTuningMemoryType
    {
        NonMusic,
        Music
    }
}
