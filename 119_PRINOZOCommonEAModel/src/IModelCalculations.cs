/*
 * Looks up one model calculation by type; ElectroAcousticModel requires exactly one factory
 * producing this.
 */
namespace PRINOZO.Common.EAModel
{
    public interface IModelCalculations
    {
        IModelCalculation GetModelCalculation(ModelCalculationType modelCalculationType);
    }
}
