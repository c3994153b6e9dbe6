namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Marks a set of modelled curves (gain, output, loudness check, per-input-level) that
    /// IFittingInstrument.GetModelCurves builds and caches by type.
    /// </summary>
    public interface IModelSpectrums
    {
    }
}
