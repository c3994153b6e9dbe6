using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Stores the collection of <see cref="IModelCalculation"/> by <see cref="ModelCalculationType"/>.
    /// This collection should be owned by the application class and
    /// injected into the model application context as an instance.
    /// </summary>
    public class ModelCalculations : IModelCalculations
    {
        // dependencies
        [SubMembersNeedDependencies]
        [FulfillsDependencies]
        private readonly Dictionary<ModelCalculationType, IModelCalculation> _modelCalculations;
        
        public ModelCalculations(
            Dictionary<ModelCalculationType, IModelCalculation> modelCalculations)
        {
            // The dictionary is kept by reference, so entries added later by the owner remain
            // visible.
            _modelCalculations = modelCalculations;
        }

        public IModelCalculation GetModelCalculation(ModelCalculationType modelCalculationType)
        {
            // An unregistered type throws KeyNotFoundException from the dictionary indexer.
            return _modelCalculations[modelCalculationType];
        }
    }
}
