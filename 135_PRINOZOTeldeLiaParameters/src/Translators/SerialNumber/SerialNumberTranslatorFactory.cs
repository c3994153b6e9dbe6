/*
 * Builds a single SerialNumberTranslator that exposes MDA_SerialNumber. It finds the raw serial
 * number parameter and its length parameter by name substring, and it copies the raw parameter's
 * preset.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.Translators;

namespace PRINOZO.TeldeLia.Parameters.Translators.SerialNumber
{
  /// <summary>
  /// Translator Factory producing translators that use Unsafe Code pages to create parameter values
  /// </summary>
  public class SerialNumberTranslatorFactory : ParameterRenamingTranslatorFactory<ParameterRenamingTranslator<string>>
  {
    /// <inheritdoc />
    public override IEnumerable<ParameterRenamingTranslator<string>> CreateTranslatorAssociations(
      IParameterRenamingTranslatorDiscoveryContext context)
    {
      // First throws when nothing matches. The support check covers only this name, so a missing
      // length parameter throws when the sequence is enumerated.
      ParameterIdentifier unsafeSerialNumberParameter =
        context.AvailableParameters.First(pi => pi.Name.Contains("MDA_SerialNumberUnsafe"));
      ParameterIdentifier serialNumberParameter =
        context.AvailableParameters.First(pi => pi.Name.Contains("MDA_SerialNumberLength"));

      // The target keeps the raw parameter's preset, so each preset gets its own matching target.
      yield return new SerialNumberTranslator(
        ParameterIdentifier.Create("MDA_SerialNumber", unsafeSerialNumberParameter.Preset),
        unsafeSerialNumberParameter, serialNumberParameter);
    }

    /// <inheritdoc />
    public override bool IsComponentSupportedFor(IParameterRenamingTranslatorDiscoveryContext context)
    {
      return context.AvailableParameters.Any(pi => pi.Name.Contains("MDA_SerialNumberUnsafe"));
    }
  }
}
