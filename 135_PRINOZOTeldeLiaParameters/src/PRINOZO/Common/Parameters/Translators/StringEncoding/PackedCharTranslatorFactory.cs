using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.TeldeLia.Parameters.Translators.StringEncoding;

namespace PRINOZO.Common.Parameters.Translators.StringEncoding
{
  /// <summary>
  /// Parameter Renaming Translators 
  /// </summary>
  public class PackedCharTranslatorFactory : ParameterRenamingTranslatorFactory<ParameterRenamingTranslator<string>>
  {
    /// <summary>
    /// Each unsafe source parameter maps to its readable target and the translator that unpacks it.
    /// Only sources found in the discovery context yield a translator, so the same map drives both
    /// support detection and creation.
    /// </summary>
    private static readonly Dictionary<ParameterIdentifier, KeyValuePair<ParameterIdentifier, PackedCharTranslator>>
      UnsafeStringParameters = new() { { new ParameterIdentifier("MDA_MatrixSlopeUnsafe"),
                                         new KeyValuePair<ParameterIdentifier, PackedCharTranslator>(
                                             new ParameterIdentifier("MDA_MatrixSlope"),
                                             new PackedCharTranslator(Encoding.ASCII)) } };

    /// <summary>
    /// Determine if Component is supported by the parameters available in the given context
    /// </summary>
    /// <param name="context">The discovery context listing the available parameters</param>
    /// <returns>True if Component supports Information, else False</returns>
    public override bool IsComponentSupportedFor(IParameterRenamingTranslatorDiscoveryContext context)
    {
      // Supported as soon as any one source parameter is present; the rest need not be.
      return UnsafeStringParameters.Keys.Any(param => context.AvailableParameters.Contains(param));
    }

    /// <inheritdoc />
    public override IEnumerable<ParameterRenamingTranslator<string>> CreateTranslatorAssociations(
      IParameterRenamingTranslatorDiscoveryContext context)
    {
      // The set is filtered again by availability, so a translator is never built for a source
      // that the context does not list.
      foreach (KeyValuePair<ParameterIdentifier, KeyValuePair<ParameterIdentifier, PackedCharTranslator>> m in
        UnsafeStringParameters.Where(p => context.AvailableParameters.Contains(p.Key)))
      {
        // The source parameter is passed first and the readable target second, matching the
        // structure translator's constructor order.
        yield return new PackedCharStructureTranslator(m.Key, m.Value.Key, m.Value.Value);
      }
    }
  }
}
