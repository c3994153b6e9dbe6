namespace ProFit.Application.FittingLogicCore.FittingAdjustments;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

/// <summary>
/// Wraps an <see cref="IAdjustment{T}"/> and only displays the current <see cref="IPositionMap{T}"/>.
/// </summary>
/// <typeparam name="T">Generic type T that can define an <see cref="IAdjustment{T}"/>.</typeparam>
public class CurrentPositionOnlyEnabledAdjustmentProxy<T> : FittingAdjustmentProxyBase<T, PositionMapProxy<T, PositionItemProxyWithLocalEnabled>, PositionItemProxyWithLocalEnabled>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CurrentPositionOnlyEnabledAdjustmentProxy{T}"/> class.
    /// </summary>
    /// <param name="adjustment">The <see cref="IAdjustment{T}"/> being proxied.</param>
    public CurrentPositionOnlyEnabledAdjustmentProxy(IAdjustment<T> adjustment)
        : base(adjustment)
    {
        // Without this first pass every proxy item keeps its default Enabled state until the first
        // position change.
        UpdateEnabledStates(adjustment);
    }

    /// <summary>
    /// Updates the enabled state of all <see cref="IPositionItem"/> in the <paramref name="adjustment"/> to only enable the current position.
    /// </summary>
    /// <param name="adjustment">The adjustment being proxied.</param>
    private void UpdateEnabledStates(IAdjustment<T> adjustment)
    {
        // Set all positions to disabled
        foreach (var pos in PositionMap.OrderedPositionItems)
        {
            (pos as PositionItemProxyWithLocalEnabled)!.Enabled = false;
        }

        // Only set the current position to enabled.
        (PositionMap[adjustment.Position] as PositionItemProxyWithLocalEnabled)!.Enabled = true;
    }

    /// <inheritdoc/>
    public override void RealAdjustment_PositionChanged(object? sender, PositionChangedEventArgs<T> e)
    {
        base.RealAdjustment_PositionChanged(sender, e);
        // This runs after the base handler, on each real position change, so the enabled state
        // follows the current position.
        UpdateEnabledStates(RealAdjustment);
    }
}
