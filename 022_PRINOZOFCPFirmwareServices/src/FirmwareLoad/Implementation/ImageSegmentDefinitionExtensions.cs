/*
 * Checks an image segment against selected conditions: it fails only when it has a condition with
 * the same id, compared case-insensitively, but a different value; ids the segment lacks never
 * cause failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation
{
  public static class ImageSegmentDefinitionExtensions
  {
    public static bool MeetsConditions(this IImageSegmentDefinition imageSegmentDefinition, IList<Condition> selectedConditions)
    {
      foreach (var condition in selectedConditions)
      {
        var condition1 = condition;
        var foundCondition = imageSegmentDefinition.Conditions.FirstOrDefault(c => c.Id.Equals(condition1.Id, StringComparison.OrdinalIgnoreCase));

        // A matching condition with a different value fails the check
        if (foundCondition != null && !foundCondition.Value.Equals(condition.Value, StringComparison.OrdinalIgnoreCase))
        {
          return false;
        }
      }

      // An empty selection also ends here with true.
      return true;
    }
  }
}
