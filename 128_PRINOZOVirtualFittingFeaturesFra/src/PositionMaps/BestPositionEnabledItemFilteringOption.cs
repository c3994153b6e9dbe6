namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
    /// <summary>
    /// Which position items a best-position search considers.
    /// </summary>
    public enum BestPositionEnabledItemFilteringOption
    {
        AllowAllItemsRegardlessOfEnabled,
        EnabledPositionsOnly,
    }
}
