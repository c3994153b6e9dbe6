/*
 * Builds a VirtualHearingAidFactory using the default feature, EA model and virtual fitting
 * service discovery mechanisms; the caller may pass its own service mechanism instead.
 * CreateVhaFactory takes its options from CreateFactoryOptions, which starts from
 * FactoryOptions.Fitting and swaps in a Meco with narrow dynamic range compression when the
 * FeatureFlag_EnableNDRC app setting reads true, with false passed as the default.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.DataAccess;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.App.HearingAid.PC;
using ProFit.Framework.Configuration;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Utils
{
	/// <summary>
	/// Holds no state, so each call reads the feature flag again and builds a new factory.
	/// </summary>
	public static class VhaUtils
	{
		/// <summary>
		/// Constructs a default <see cref="VirtualHearingAidFactory"/>
		/// </summary>
		/// <param name="commonDataPath">Data path</param>
		/// <param name="dataAccess">Repository Container</param>
		/// <param name="serviceDiscoveryMechanism">Service Discovery Mechanism. If missing then <see cref="DiscoveryMechanism.GetVirtualFittingServiceDiscoveryMechanism"/> will be used.</param>
		/// <returns></returns>
		public static VirtualHearingAidFactory CreateVhaFactory(
			ICommonDataPath commonDataPath,
			RepositoryContainer dataAccess,
			VirtualFittingServiceDiscoveryMechanism? serviceDiscoveryMechanism = null)
		{
			// Only the path, repository, discovery mechanisms and options are supplied;
			// featureData through directoryService are passed as their default values.
			return new VirtualHearingAidFactory(
				commonDataPath,
				dataAccess,
				DiscoveryMechanism.GetFeatureDiscoveryMechanism(),
				serviceDiscoveryMechanism ?? DiscoveryMechanism.GetVirtualFittingServiceDiscoveryMechanism(),
				DiscoveryMechanism.GetEAModelDiscoveryMechanism(),
				featureData: default,
				serviceData: default,
				applicationCache: default,
				logger: default,
				directoryService: default,
				options: CreateFactoryOptions());
		}

		/// <summary>
		/// Construct a default <see cref="IFactoryOptions"/>
		/// </summary>
		/// <returns></returns>
		public static IFactoryOptions CreateFactoryOptions()
			=> FactoryOptions.Fitting with
			{
				Meco = AppConfigSettings.GetAppSettingBool(
						"FeatureFlag_EnableNDRC",
						false)
					? FactoryOptions.Fitting.Meco.WithNarrowDynamicRangeCompression()
					: FactoryOptions.Fitting.Meco
			};
	}
}
