using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation
{
    /// <summary>
    /// Provides an interface to an object that performs automatic gain acclimation.
    /// </summary>
    public interface IAutomaticGainAcclimationSubService
    {
        /// <summary>
        /// Gets the modeled response with the acclimation reduction removed (thus, acclimated to full target gain)
        /// </summary>
        /// <param name="presetIndex">The preset index with which to model the response.</param>
        /// <param name="inputLevels">List of input levels to model.</param>
        /// <param name="couplerMode">The coupler mode at which to model the response.</param>
        /// <param name="levelUnit">The level unit to be applied to the outputted spectra.</param>
        /// <param name="inputStimulusType">The type of input stimulus with which to model.</param>
        /// <returns>A dictionary of spectra, keyed on input level (dBSPL).</returns>
        IReadOnlyDictionary<int, Spectrum> GetModeledResponseWithoutAcclimationReduction(
            int presetIndex,
            IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode,
            LevelUnit levelUnit,
            InputStimulusType inputStimulusType);
    }

    /// <summary>
    /// Provides an interface for an object that determines required delta
    /// gain acclimations (such as automatic and manual)
    /// </summary>
    public interface IGainAcclimationService : IVirtualFittingService
    {
        /// <summary>
        /// Gets an object that performs automatic gain acclimation
        /// </summary>
        IAutomaticGainAcclimationSubService AutomaticGainAcclimation { get; }

        /// <summary>
        /// Gets an object that performance manual gain acclimation
        /// </summary>
        IManualGainAcclimationSubService ManualGainAcclimation { get; }
    }
}
