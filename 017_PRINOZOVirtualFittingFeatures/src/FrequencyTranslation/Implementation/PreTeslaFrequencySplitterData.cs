/*
 * Supplies a shared table of splitting filter gain vectors, one per splitting frequency, and the
 * vector position used to tell those vectors apart.
 */
namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation
{
  using System.Collections.Generic;

  using PRINOZO.Common.Extensions.System;

  public class PreTeslaFrequencySplitterData : IFrequencySplitterData
  {
    private static PreTeslaFrequencySplitterData _common;
    /// <summary>
    /// The private constructor leaves Common as the only way to get an instance; it is created on
    /// first access through ThreadSafe.LazyInit.
    /// </summary>
    public static PreTeslaFrequencySplitterData Common => _common = ThreadSafe.LazyInit(ref _common, () => new PreTeslaFrequencySplitterData());

    private PreTeslaFrequencySplitterData()
    {
      this.TranslationDictionary = new Dictionary<SplittingFrequency, IReadOnlyList<double>>
      {
          {
            SplittingFrequency.At2500Hz, new List<double> { -60.0, -40.0, -40.0, -40.0, -8.0, 0.0, 0.0, 0.0, 0.0 }
          },
          {
            SplittingFrequency.At3000Hz, new List<double> { -60.0, -40.0, -40.0, -40.0, -40.0, -8.0, 0.0, 0.0, 0.0 }
          }
      };
    }

    public IReadOnlyDictionary<SplittingFrequency, IReadOnlyList<double>> TranslationDictionary { get; }
    /// <summary>
    /// Index 5 holds 0.0 in the 2500 Hz vector and -8.0 in the 3000 Hz vector, so the gain stored
    /// there separates the two.
    /// </summary>
    public int FilterGainsIndex => 5;
  }
}
