namespace PRINOZO.VirtualFitting.Features.Framework
{
    /*
     Denotes a feature whose adjustments can be affected by the target match procedure (it can change or become overridden).
     */
    public interface IHasAdjustmentAffectedByTargetMatch
    {
        /// <summary>
        /// Called with the preset about to be matched. The post call's flag tells whether the match
        /// ran during a memory change.
        /// </summary>
        void ApplyPreTargetMatchAdjustmentChange(int presetIndex);

        void ApplyPostTargetMatchAdjustmentChange(int presetIndex, bool isTargetMatchDuringMemoryChange);
    }
}
