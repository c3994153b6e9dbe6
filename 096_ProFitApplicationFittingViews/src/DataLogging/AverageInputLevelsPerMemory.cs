/*
 * Holds the left and right attenuation for one memory and an enabled flag as bindable properties.
 * Each setter goes through SetProperty so bound views are notified, and RefreshAttenuation updates
 * both sides in one call.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
  public partial class AverageInputLevelsPerMemory : DataLoggingMeasuredValueMapping
  {
    internal int MemoryIndex { get; private set; }

    private bool _isEnabled;

    public bool IsEnabled
    {
      get { return this._isEnabled; }
      set { this.SetProperty(ref this._isEnabled, value); }
    }

    private int _leftAttenuation;

    public int LeftAttenuation
    {
      get { return this._leftAttenuation; }
      set { this.SetProperty(ref this._leftAttenuation, value); }
    }

    private int _rightAttenuation;

    public int RightAttenuation
    {
      get { return this._rightAttenuation; }
      set { this.SetProperty(ref this._rightAttenuation, value); }
    }

    /// <summary>
    /// Left is assigned before right, and each side raises its own notification through its setter.
    /// </summary>
    public void RefreshAttenuation(int leftAttenuation, int rightAttenuation)
    {
      this.LeftAttenuation = leftAttenuation;
      this.RightAttenuation = rightAttenuation;
    }
  }
}
