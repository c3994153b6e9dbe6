using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Tinnitus;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Builds tinnitus models. The firmware channel count is passed separately because it can
    /// differ from the channel list length.
    /// </summary>
    public interface ITinnitusModelFactory
    {
	    /// <summary>
		/// Creates a new, populated, initialized, <see cref="ITinnitusModel"/>.
		/// </summary>
		/// <param name="modelInputReceiverData">The <see cref="IModelInputReceiverData"/> instance to use, this is mostly for the serial number.</param>
		/// <param name="modelInputCircuitData">The <see cref="IModelInputCircuitData"/> instance to use.</param>
		/// <param name="modelInputAcousticPlumbing">The <see cref="IModelInputAcousticPlumbingData"/> instance to use.</param>
		/// <param name="tinnitusChannelCollection">The <see cref="IChannel"/> collection, specific to tinnitus, to use, this carries data regarding bandcount.</param>
		/// <param name="tinnitusFirmwareChannelCount">The number of channels available in firmware, this can be different from the number of items in <paramref name="tinnitusChannelCollection"/>.</param>
		/// <param name="modelInputTinnitusStimulus">The <see cref="IModelInputTinnitusStimulus" /> instance to use.</param>
		/// <returns>The created <see cref="ITinnitusModel"/>.</returns>
		ITinnitusModel CreateTinnitusModel(IModelInputReceiverData modelInputReceiverData, IModelInputCircuitData modelInputCircuitData, IModelInputAcousticPlumbingData modelInputAcousticPlumbing, IReadOnlyList<IChannel> tinnitusChannelCollection, int tinnitusFirmwareChannelCount, IModelInputTinnitusStimulus modelInputTinnitusStimulus);
    }

    /// <summary>
    /// Tinnitus noise output model. It raises change notifications so that dependent views
    /// recompute when inputs change.
    /// </summary>
    public interface ITinnitusModel : IModelChangeNotifier
	{
        /// <summary>
        /// Returns the <see cref="Spectrum"/> of fully configured tinnitus stimulus in 2CC
        /// </summary>
        /// <param name="presetIndex">considered preset index</param>
		/// <returns><see cref="Spectrum"/> of Tinnitus modeled output</returns>
		Spectrum GetModeledTinnitusStimulusIn2cc(int presetIndex);

        /// <summary>
        /// Returns the stimulus level of a specific band
        /// </summary>
        /// <param name="presetIndex">The preset ID of the considered preset</param>
        /// <param name="bandIndex">The band of which to return the stimulus level for</param>
        /// <returns>The stimulus level in dBSPL</returns>
        double GetStimulusLevelIn2cc(int presetIndex, int bandIndex);

        /// <summary>
        /// Returns the digital level of the passed value. 
        /// </summary>
        /// <param name="acousticLevel">The level to convert to digital output</param>
        /// <param name="bandIndex">The band the level relates to</param>
        /// <returns>The digital level that corresponds to the passed value.</returns>
        int GetDigitalLevel(double acousticLevel, int bandIndex);

        /// <summary>
        /// Returns the acoustic level in dB SPL that corresponds to the given level
        /// </summary>
        /// <param name="digitalLevel">The digital level that needs to be converted.</param>
        /// <param name="bandIndex">The band the level relates to</param>
        /// <returns>The converted acoustic level in dB SPL</returns>
        double GetAcousticLevel(double digitalLevel, int bandIndex);
	}

}
