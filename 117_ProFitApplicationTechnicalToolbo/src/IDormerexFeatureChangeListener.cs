namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Receives a callback when a DORMEREX feature has changed.
    /// </summary>
    public interface IDormerexFeatureChangeListener
    {
        void OnDormerexFeatureChanged();
    }
}
