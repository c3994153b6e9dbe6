using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.Translators;
using JetBrains.Annotations;

namespace PRINOZO.TeldeLia.Parameters.Translators.DateTimeEncoding
{
  /// <summary>
  /// Translator for date/time expressed as seconds since the epoch.
  /// </summary>
  public class SecondsSinceTranslator : CustomTranslator<uint, DateTimeOffset>
  {
    private readonly DateTimeOffset _effectiveEpoch;
    [CanBeNull]
    private static SecondsSinceTranslator _utcSinceTheMillenia;
    [CanBeNull]
    private static SecondsSinceTranslator _utcSinceUnixEpoch;

    /// <summary>
    /// Initialize a new instance of the <see cref="SecondsSinceTranslator"/> class.
    /// </summary>
    /// <param name="effectiveEpoch">The effective epoch.</param>
    public SecondsSinceTranslator(DateTimeOffset effectiveEpoch)
    {
      _effectiveEpoch = effectiveEpoch;
    }

    /// <summary>
    /// Translator for seconds since 2000-01-01 00:00:00 UTC.
    /// </summary>
    public static SecondsSinceTranslator UtcSinceTheMillenia =>
      ThreadSafe.LazyInit(ref _utcSinceTheMillenia,
        () => new SecondsSinceTranslator(new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero)));

    /// <summary>
    /// Translator for seconds since 1970-01-01 00:00:00 UTC.
    /// </summary>
    public static SecondsSinceTranslator UtcSinceUnixEpoch =>
      ThreadSafe.LazyInit(ref _utcSinceUnixEpoch,
        () => new SecondsSinceTranslator(new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)));

    /// <summary>
    /// Returns an element count where the value may be overridden by derived classes.
    /// </summary>
    /// <returns>
    /// A non-null value indicating the element count.
    /// </returns>
    public override int? OverrideElementCount => 1;

    /// <inheritdoc />
    public override DateTimeOffset Deserialize(uint src)
    {
      // Every uint value can be represented; for example 86400 from the 2000 epoch gives
      // 2000-01-02 00:00 UTC.
      return _effectiveEpoch.AddSeconds(src);
    }

    /// <inheritdoc />
    public override uint Serialize(DateTimeOffset src)
    {
      // Both sides are converted to UTC, so the offset of the input does not change the stored
      // count.
      double secondsSinceUnixEpoch = (src.ToUniversalTime() - _effectiveEpoch.ToUniversalTime()).TotalSeconds;

      if (secondsSinceUnixEpoch < 0)
      {
        throw new ArgumentOutOfRangeException(nameof(src),
          FormattableString.Invariant($"{src} is not 0-{int.MaxValue} seconds after {_effectiveEpoch}"));
      }

      // Fractions of a second are truncated. The error text names int.MaxValue, but only negative
      // values are rejected; the cast to uint has no upper check.
      return (uint)secondsSinceUnixEpoch;
    }
  }
}
