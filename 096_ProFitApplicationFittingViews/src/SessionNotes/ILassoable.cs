namespace ProFit.Application.FittingViews.SessionNotes
{
    /// <summary>
    /// Marks a data context that the lasso selection collects and hands to the ILassoManager.
    /// </summary>
    public interface ILassoable
    {
    }
}
