#region Imports

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
#endregion

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation
{
  /// <summary>
  /// A Parameter Transformation rule that is responsible for scaling up/down
  /// a parameter that is common to all memories passed
  /// to a particular memory. The algorithm works as follows:
  /// 1) Ensure parameter passed is a common parameter based 
  ///    on the Vault Config XML
  /// 2) Create a new parameter (i.e Analysis_TC_Set1) for each
  ///    Memory (i.e Memory_1, Memory_2, etc)
  /// 3) Return list of newly created parameters with values for
  ///    each memory. We pass this back to the translater to complete
  ///    the translation.
  /// </summary>
  /// <example>
  /// Given this Translator and these parameters:
  /// PrimaryTranslator ("Analysis_TC_Set1", someValue);
  /// PrimaryTranslator ("Analysis_TC_Set2", someValue2);
  /// <para/>
  /// We would reverse translate it by creating a parameter for each memory:
  /// ("Analysis_TC_Set1_Memory_1", someValue)
  /// ("Analysis_TC_Set2_Memory_1", someValue2)
  /// <para/>
  /// ("Analysis_TC_Set1_Memory_2", someValue)
  /// ("Analysis_TC_Set2_Memory_2", someValue2)
  /// </example>
  public class PerMemoryParameterRule : LogicalParameterSplittingRule
  {
    #region Properties

    /// <summary>
    /// Built once on first use, keyed by parameter name, so membership checks are cheap.
    /// </summary>
    private HashSet<string> PerMemoryParameters => _perMemoryParameters ??
      (_perMemoryParameters = _transforms.PerMemoryParams.ToHashSet(x => x.Name));

    #endregion

    #region Interface Implementations

    /// <summary>
    /// The flag given to the base here is false, while the split rule passes true.
    /// </summary>
    public PerMemoryParameterRule() : base(false)
    {
    }

    protected override bool RequiresTransformation(string parameter)
    {
      return PerMemoryParameters.Contains(parameter);
    }

    /// <summary>
    /// The name gets a "~index " prefix, for example index 2 and "Gain" give "~2 Gain".
    /// </summary>
    protected override string CreateParameterName(int index, string currentName)
    {
      return FormattableString.Invariant($"~{index} {currentName}");
    }

    #endregion

    #region Methods

    #region AutoProperties

    [NeedsDependency]
    private readonly ParameterTransformationEntity _transforms;

    #endregion

    private HashSet<string> _perMemoryParameters;

    #endregion
  }
}
