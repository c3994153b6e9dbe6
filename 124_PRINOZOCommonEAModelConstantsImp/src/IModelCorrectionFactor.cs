namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// Correction added to every band of the model output, in dB.
    /// </summary>
    public interface IModelCorrectionFactor
    {
        double Value { get; }
    }
}
