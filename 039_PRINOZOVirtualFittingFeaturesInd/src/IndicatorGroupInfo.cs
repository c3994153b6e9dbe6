namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// Names the global indicator group, the one every indicator belongs to, whose levels undo states keep.
    /// </summary>
    public static class IndicatorGroupInfo
    {
        public const IndicatorGroupId InfoId = IndicatorGroupId.All;
    }
}
