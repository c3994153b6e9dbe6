using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation
{
	public interface IBandwidthParameterSetPositionsProvider
	{
		/// <summary>
		/// Gets the positions for the bandwidth parameter sets.
		/// </summary>
		/// <param name="airConductionThresholdSpectrum">The air conduction threshold spectrum (used to determine SpecialParam2)</param>
		/// <returns>The bandwidth positions, ordered by bandwidth parameter etc.</returns>
		BandwidthParameterSet[] GetBandwidthParameterSetValues(AudiogramSpectrum airConductionThresholdSpectrum);
	}
}
