/*
 * Maps four raw "Unsafe" parameters to readable date/time parameters, each paired with a
 * seconds-since translator. The data-log-cleared and mobile-modification times count seconds from
 * 2000-01-01 UTC, and the fitting and brand times count from 1970-01-01 UTC. The factory reports
 * support when any raw key is available, and it yields one SecondsSinceStructureTranslator per
 * available key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.Translators;

namespace PRINOZO.TeldeLia.Parameters.Translators.DateTimeEncoding
{
  /// <summary>
  /// <see cref="ParameterRenamingTranslatorFactory{TParameterRenamingTranslator}"/> for date/time parameters.
  /// </summary>
  public class DateTimeTranslatorFactory : ParameterRenamingTranslatorFactory<ParameterRenamingTranslator<DateTimeOffset>>
  {
    /// <summary>
    /// Backing field for the table, which is built on first access and then reused.
    /// </summary>
    private static Dictionary<ParameterIdentifier, KeyValuePair<ParameterIdentifier, SecondsSinceTranslator>>
      _unsafeTargetParameters;

    /// <summary>
    /// Each key is the raw parameter, and its value pairs the readable target with its epoch
    /// translator. For example, a raw MDA_FittingTimeUnsafe of 60 reads as 1970-01-01 00:01:00 UTC,
    /// while the same 60 in MDA_BrandTimeUnsafe reads the same way, but in MDA_FittingTime's
    /// millennium-based siblings it reads as 2000-01-01 00:01:00 UTC.
    /// </summary>
    private static Dictionary<ParameterIdentifier, KeyValuePair<ParameterIdentifier, SecondsSinceTranslator>>
      UnsafeTargetParameters =>
      _unsafeTargetParameters ??=
        new Dictionary<ParameterIdentifier, KeyValuePair<ParameterIdentifier, SecondsSinceTranslator>>
        {
          {
            new ParameterIdentifier("MDA_DataLogClearedTimeUnsafe"),
            new KeyValuePair<ParameterIdentifier, SecondsSinceTranslator>(
              new ParameterIdentifier("MDA_DataLogClearedTime"), SecondsSinceTranslator.UtcSinceTheMillenia)
          },
          {
            new ParameterIdentifier("MDA_MobileModificationTimeUnsafe"),
            new KeyValuePair<ParameterIdentifier, SecondsSinceTranslator>(
              new ParameterIdentifier("MDA_MobileModificationTime"), SecondsSinceTranslator.UtcSinceTheMillenia)
          },
          {
            new ParameterIdentifier("MDA_FittingTimeUnsafe"), new KeyValuePair<ParameterIdentifier, SecondsSinceTranslator>(
              new ParameterIdentifier("MDA_FittingTime"), SecondsSinceTranslator.UtcSinceUnixEpoch)
          },
          {
            new ParameterIdentifier("MDA_BrandTimeUnsafe"), new KeyValuePair<ParameterIdentifier, SecondsSinceTranslator>(
              new ParameterIdentifier("MDA_BrandTime"), SecondsSinceTranslator.UtcSinceUnixEpoch)
          }
        };

    /// <inheritdoc />
    public override bool IsComponentSupportedFor(IParameterRenamingTranslatorDiscoveryContext context)
    {
      return UnsafeTargetParameters.Keys.Any(param => context.AvailableParameters.Contains(param));
    }

    /// <inheritdoc />
    public override IEnumerable<ParameterRenamingTranslator<DateTimeOffset>> CreateTranslatorAssociations(
      IParameterRenamingTranslatorDiscoveryContext context)
    {
      // Keys that are absent from the context are skipped, so an empty context yields no
      // translators.
      foreach (KeyValuePair<ParameterIdentifier, KeyValuePair<ParameterIdentifier, SecondsSinceTranslator>> m in
        UnsafeTargetParameters.Where(p => context.AvailableParameters.Contains(p.Key)))
      {
        // The raw key comes first, then the readable target, then the translator, matching the
        // constructor's parameter order.
        yield return new SecondsSinceStructureTranslator(m.Key, m.Value.Key, m.Value.Value);
      }
    }
  }
}
