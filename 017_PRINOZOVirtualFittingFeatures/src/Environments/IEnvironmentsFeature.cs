using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Environments
{
	/// <summary>
	/// Definition of the parameters used in the Environments feature.
	/// </summary>
	public interface IEnvironmentsFeature : IFeature, IHasFeaturePresets<IEnvironmentsFeaturePreset>
	{
		/// <summary>
		/// When true, channel gains are pushed below the maximum stable gain on an environment
		/// change to avoid feedback.
		/// </summary>
		bool MoveChannelGainsBelowMaxStableGainOnEnvironmentChange { get; set; }
	}
}
