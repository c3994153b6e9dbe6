/*
 * Keeps a boolean adjustment true when at least one of a fixed set of integer environment
 * classification adjustments is at a non-zero position, and false otherwise. The set is captured
 * once in the constructor, and Apply ignores which adjustment changed, recomputing from the whole
 * set on every call.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
  public class MaintainValidEnvironmentClassificationEnabledPositionRule : IAdjustmentPositionDependencyRule<int, bool>
  {
    #region Instance Data

    private readonly IReadOnlyCollection<IReadOnlyAdjustment<int>> _environmentClassificationAdjustments;

    #endregion


    #region Constructor

    public MaintainValidEnvironmentClassificationEnabledPositionRule(IEnumerable<IReadOnlyAdjustment<int>> environmentClassificationAdjustments)
    {
      // A null or empty sequence is rejected, so Apply always has at least one adjustment to test.
      this._environmentClassificationAdjustments = environmentClassificationAdjustments.ThrowIfNullOrEmpty(nameof(environmentClassificationAdjustments)).AsReadOnlyCollection();
    }

    #endregion


    #region Implementation of IAdjustmentPositionDependencyRule<in int,bool>

    public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
    {
      affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

      // Example: positions 0, 0 and 3 give true; all zeros give false.
      affectedAdjustment.Position = _environmentClassificationAdjustments.Any(adj => adj.Position != default);
    }

    #endregion
  }
}
