#region Imports

using PRINOZO.Common.ComponentFramework;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation
{
  /// <summary>
  /// A Parameter Transformation rule that is responsible for scaling up/down
  /// a parameter that has the same value for all memories passed to logic.
  /// The algorithm works as follows:
  /// 
  /// 1) Ensure parameter passed is a common parameter based on the Vault
  ///    Config XML
  /// 2) Create a new parameter (i.e Analysis_TC_Set1) for each Memory (i.e
  ///    Memory_1, Memory_2, etc)
  /// 3) Return list of newly created parameters with values for each memory.
  ///    We pass this back to the translator to complete the translation.
  /// 
  /// <example>
  /// Given this Translator and these parameters:
  ///    PrimaryTranslator ("Analysis_TCOffset", someValue);
  ///    
  /// We would reverse translate it by creating a parameter for each memory:
  ///    ("Analysis_TCOffset_Memory_1", someValue)
  ///    ("Analysis_TCOffset_Memory_2", someValue)
  /// </example>
  /// </summary>
  public class SplitParameterRule : LogicalParameterSplittingRule
  {
    #region Properties

    /// <summary>
    /// Each name maps to index–name pairs that give the new name per memory index. It is built once
    /// on first use.
    /// </summary>
    private IDictionary<string, List<KeyValuePair<int, string>>> ParametersToSplit => _parametersToSplit ??
      (_parametersToSplit = ParameterTransformationEntity.FormatSplitParameterRules(_configTransforms.SplitParameters));

    #endregion

    #region Interface Implementations

    /// <summary>
    /// The base gets true, unlike the per-memory rule.
    /// </summary>
    public SplitParameterRule() : base(true)
    {
    }

    protected override bool RequiresTransformation(string parameter)
    {
      return ParametersToSplit.ContainsKey(parameter);
    }

    protected override string CreateParameterName(int index, string currentName)
    {
      // SingleOrDefault throws if an index is listed twice. A missing index gives a default pair
      // with a null name, which the check below rejects.
      var indexValuePair = ParametersToSplit[currentName].SingleOrDefault(x => x.Key == index);
      if (string.IsNullOrWhiteSpace(indexValuePair.Value))
      {
        throw new InvalidOperationException(FormattableString.Invariant($"Invalid rename for parameter {currentName} at index {index}. It is possible that the rename index hasn't been defined."));
      }

      return indexValuePair.Value;
    }

    #endregion

    #region Methods

    #region AutoProperties

    [NeedsDependency]
    private readonly ParameterTransformationEntity _configTransforms;

    #endregion

    private IDictionary<string, List<KeyValuePair<int, string>>> _parametersToSplit;

    #endregion
  }
}
