#region Imports

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
#endregion

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation
{
  /// <summary>
  /// This change is to appease the Windows Clipboard and Excel which both use the
  /// semicolon (;) as a separator character.  This change does so by replacing
  /// the Memory_x_Name legacy parameter name with a string in the global mapping
  /// format (with the default firmware index).  Replacing these parameter names
  /// allows us to have semicolons delimiting the mdaExcel Sheet without the
  /// underlying clipboard operation munging all those names into wizard-style
  /// (like excel) for columns headers.
  /// </summary>
  public class RenameMemoryNameRule : ILogicalParameterTransformRule
  {
    /// <summary>
    /// A key must be longer than "Memory" plus "_Name" so that there is something between them to
    /// parse.
    /// </summary>
    private readonly int _minimumLength = Suffix.Length + Prefix.Length;
    #region Properties

    public LogicalTransformationPhase Phase { get; } = LogicalTransformationPhase.Parameter;

    #endregion

    #region Interface Implementations

    public bool IsApplicableTo(ParameterTransformationContext context)
    {
      return context.Memories
        .SelectMany(memory => memory.Value)
        .Any(param =>
          param.Key.StartsWith(Prefix, StringComparison.Ordinal)
          && param.Key.EndsWith(Suffix, StringComparison.Ordinal)
          && param.Key.Length > _minimumLength);
    }

    public void Transform(ParameterTransformationContext context)
    {
      var parameters = new Dictionary<string, IEnumerable<KeyValuePair<string, object>>>(context.Memories.Count);

      foreach (var memory in context.Memories)
      {
        var list = new List<KeyValuePair<string, object>>();
        foreach (var parameter in memory.Value)
        {
          var parameterName = parameter.Key;
          // Keys without the Memory…_Name shape are kept unchanged.
          if (!parameter.Key.StartsWith(Prefix, StringComparison.Ordinal)
              || !parameter.Key.EndsWith(Suffix, StringComparison.Ordinal)
              || parameter.Key.Length <= _minimumLength)
          {
            list.Add(new KeyValuePair<string, object>(parameterName, parameter.Value));
            continue;
          }

          var length = parameter.Key.Length - _minimumLength;

          var keyIndex = parameter.Key.Substring(Prefix.Length, length);
          // NumberStyles.Any also accepts signs, spaces and separators in the middle part.
          var isParsed = int.TryParse(keyIndex, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedNumber);
          if (isParsed)
          {
            // The legacy number counts from 1 and the new index counts from 0, so "Memory3_Name"
            // becomes "~2 Memory_Name Unsafe".
            parameterName = FormattableString.Invariant($"~{parsedNumber - 1} Memory_Name Unsafe");
            list.Add(new KeyValuePair<string, object>(parameterName, parameter.Value));
          }
          else
          {
            // A middle part that does not parse keeps its legacy name.
            list.Add(new KeyValuePair<string, object>(parameterName, parameter.Value));
          }

        }
        parameters.Add(memory.Key, list);
      }

      context.Memories = parameters;
    }

    #endregion

    #region Methods

    #region AutoProperties

    private const string Suffix = "_Name";
    private const string Prefix = "Memory";

    #endregion

    #endregion
  }
}
