/*
 * Holds a batched adjustment together with the unbatched adjustment it came from.
 */
namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
  public record BatchedAdjustmentObjects<TPosition>(
    IAdjustment<TPosition> BatchedAdjustment,
    IAdjustment<TPosition> UnbatchedAdjustment);
}
