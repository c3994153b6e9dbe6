namespace ProFit.Application.FittingLogicCore.FittingAdjustments;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

/// <summary>
/// Wraps an <see cref="IAdjustment{T}"/> and translates it into a <see cref="PositionMapProxy{T, TPositionItemProxy}"/>.
/// </summary>
/// <typeparam name="T">Generic type T that can define an <see cref="IAdjustment{T}"/>.</typeparam>
public class FittingAdjustmentProxy<T> : FittingAdjustmentProxyBase<T, PositionMapProxy<T, PositionItemProxy>, PositionItemProxy>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FittingAdjustmentProxy{T}"/> class.
    /// </summary>
    /// <param name="adj">The <see cref="IAdjustment{T}"/> being proxied.</param>
    public FittingAdjustmentProxy(IAdjustment<T> adj)
        : base(adj)
    {
    }
}
