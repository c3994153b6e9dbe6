/*
 * A model calculation that can also process a spectrum in the reverse direction, away from the
 * ear.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel
{
    public interface IBiDirectionalModelCalculation : IModelCalculation
    {
        Spectrum ProcessAwayFromEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData);
    }
}
