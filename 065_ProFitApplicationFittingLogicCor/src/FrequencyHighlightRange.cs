namespace ProFit.Application.FittingLogicCore
{
  /// <summary>
  /// Class used for defining a range of frequencies
  /// </summary>
  public class FrequencyHighlightRange
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="FrequencyHighlightRange" /> class.
    /// </summary>
    /// <param name="minFrequency">The minimum frequency.</param>
    /// <param name="maxFrequency">The maximum frequency.</param>
    public FrequencyHighlightRange(int minFrequency, int maxFrequency)
    {
      MinFrequency = minFrequency;
      MaxFrequency = maxFrequency;
    }

    /// <summary>
    /// Gets the minimum frequency.
    /// </summary>
    /// <value>The minimum frequency.</value>
    public int MinFrequency { get; private set; }

    /// <summary>
    /// Gets the maximum frequency.
    /// </summary>
    /// <value>The maximum frequency.</value>
    public int MaxFrequency { get; private set; }
  }
}
