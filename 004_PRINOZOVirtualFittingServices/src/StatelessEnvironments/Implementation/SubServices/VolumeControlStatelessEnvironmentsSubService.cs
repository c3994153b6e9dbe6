/*
 * Stateless environment sub-service for volume control. For a supported environment it only asks
 * for the source preset's VolumeDefaultIndex parameter to be read. ApplyEnvironmentToParameters
 * and FetchPositionMaps do nothing, so this sub-service keeps no position map and writes no
 * environment-specific value.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
	public class VolumeControlStatelessEnvironmentsSubService : IStatelessEnvironmentsSubService
	{
		public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(
			IHearingAidConfigurationKey hearingAidConfigurationKey,
			RepositoryContainer dataAccess,
			EnvironmentName environmentName,
			int sourcePresetIndex,
			string sourcePresetContext,
			IList<string> contextsToRemove)
		{
			var parametersToRead = new List<ParameterIdentifier>();

			if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
			{
				parametersToRead.Add(new ParameterIdentifier(sourcePresetContext, "VolumeDefaultIndex"));
			}

			return parametersToRead;
		}

		/// <summary>
		/// Writes nothing, so the destination values are left as they are by this sub-service.
		/// </summary>
		public void ApplyEnvironmentToParameters(
			IHearingAidConfigurationKey hearingAidConfigurationKey,
			RepositoryContainer dataAccess,
			DigitalInstrumentValues destinationParameterValues,
			EnvironmentName environmentName,
			int destinationPresetIndex,
			string destinationPresetContext,
			IHearingAidConfiguration hearingAidConfiguration)
		{
		}

		/// <summary>
		/// No position map is fetched, since no value here is derived from feature data.
		/// </summary>
		public void FetchPositionMaps(
			IReadOnlyDictionary<string, FeatureData> featureData,
			IPresetConfiguration presetConfiguration,
			int sourcePresetIndex,
			EnvironmentName environmentName)
		{
		}
	}
}
