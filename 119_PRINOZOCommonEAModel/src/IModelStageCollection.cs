/*
 * An ordered chain of stages that itself acts as one model calculation. It offers lookup by stage
 * type or class, and methods that return a sub-range or a copy with some stages replaced.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel
{
    public interface IModelStageCollection : IModelCalculation
    {
        int Count { get; }
        IModelStageCollection SubModel(ModelStageType fromStage, ModelStageType toStage);
        T GetStageByClass<T>() where T : class, IModelCalculation;
        IModelCalculation GetStage(ModelStageType stageType);
        IModelStageCollection Replace(IModelStage stage);
        IModelStageCollection Replace(IList<IModelStage> stages);
    }
}
