using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel
{
    public interface IModelCalculation : IModelChangeNotifier
    {
        /// <summary>
        /// Processes the input, which has been output by the model (not including coeffs outside of the EAModel DLL) towards the ear.
        /// So, the input is the input to the mics and the output is the level at the ear.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="modelInputSource"></param>
        /// <param name="intermediateModelData"></param>
        /// <returns></returns>
        Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData);
        /// <summary>
        /// The digital instrument values this calculation currently uses as its inputs.
        /// </summary>
        DigitalInstrumentValues GetCurrentModelInputs();
    }
}
