namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// The analog path from the microphone to the ear for one tone, with saturation limiting off.
    /// </summary>
    public interface IFullAnalogWithoutSaturationModelCalculation : IModelCalculation
    {
    }
}
