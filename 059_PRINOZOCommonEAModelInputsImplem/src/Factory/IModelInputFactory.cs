using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.TeldeLia.EAModel.Inputs.Factory
{
    /// <summary>
    /// Creates the model inputs of a hearing aid configuration from the product data.
    /// </summary>
    public interface IModelInputFactory
    {
        IModelInputCollection CreateModelInputs(int hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion, IEnumerable<int> presetIndices);
    }
}
