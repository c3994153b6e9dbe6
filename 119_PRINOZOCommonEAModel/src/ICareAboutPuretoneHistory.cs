using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel
{
    /// <summary>
    /// For stages whose processing depends on whether the firmware treats the input as a pure tone;
    /// the caller decides that by passing doPuretoneProcessing.
    /// </summary>
    public interface ICareAboutPuretoneHistory
    {
        /// <summary>
        /// Processes the input towards the ear.
        /// </summary>
        /// <param name="input">Input to be processed towards the ear.</param>
        /// <param name="doPuretoneProcessing">Should only be called with true if a user has determined that firmware considers this a valid puretone input</param>
        /// <param name="modelInputSource">Whether to consider active memory settings or not</param>
        /// <param name="intermediateModelData">IntermediateModelData to be consumed by downstream stages</param>
        /// <returns>Spectrum of level towards the ear.</returns>
        Spectrum ProcessTowardsEar(Spectrum input, bool doPuretoneProcessing, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData);
    }
}
