namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// The channel detector levels that a firmware input spectrum produces.
    /// </summary>
    public interface IDetectorLevelsModelCalculation : IModelCalculation
    {
    }
}
