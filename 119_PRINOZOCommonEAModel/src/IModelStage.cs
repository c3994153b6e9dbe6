/*
 * A model calculation tagged with its ModelStageType; ModelStageCollection allows one stage per
 * type.
 */
namespace PRINOZO.Common.EAModel
{
    public interface IModelStage : IModelCalculation
    {
        ModelStageType ModelStageType { get; }
    }
}
