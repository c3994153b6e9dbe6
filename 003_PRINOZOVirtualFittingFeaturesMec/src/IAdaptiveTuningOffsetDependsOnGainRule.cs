namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// Recalculates adaptive tuning offsets after the gains they depend on changed.
    /// </summary>
    public interface IAdaptiveTuningOffsetDependsOnGainRule
    {
        void Apply(bool isDeserializing);
    }
}
