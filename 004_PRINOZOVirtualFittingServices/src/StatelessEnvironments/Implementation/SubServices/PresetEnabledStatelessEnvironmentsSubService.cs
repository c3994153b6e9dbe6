/*
 * Stateless environment sub-service for the preset enabled flag. FetchPositionMaps builds a bool
 * position map for the IsPresetEnabled adjustment of the source preset from the Preset Enabled
 * feature data. GetParametersToRead reports that map's parameters, and
 * ApplyEnvironmentToParameters writes the map's values for its true entry into the destination
 * preset. The map is kept in a field between calls, so FetchPositionMaps must run first. When the
 * feature data lacks the key, the map is null and nothing is applied.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
	public class PresetEnabledStatelessEnvironmentsSubService : IStatelessEnvironmentsSubService
	{
		private const string _featureDataKey = "Preset Enabled";

		private readonly IPositionMapFactory _positionMapFactory;

		/// <summary>
		/// Set only by FetchPositionMaps and replaced on each fetch.
		/// </summary>
		private IPositionMap<bool> _positionMap;

		public PresetEnabledStatelessEnvironmentsSubService(IPositionMapFactory positionMapFactoryOverride = null)
		{
			_positionMapFactory = positionMapFactoryOverride ?? PositionMapFactory.Common;
		}

		public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(
			IHearingAidConfigurationKey hearingAidConfigurationKey,
			RepositoryContainer dataAccess,
			EnvironmentName environmentName,
			int sourcePresetIndex,
			string sourcePresetContext,
			IList<string> contextsToRemove)
		{
			var parametersToRead = new List<ParameterIdentifier>();

			// Unsupported environments read nothing for this feature.
			if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
			{
				parametersToRead.AddIfSupported(
					_positionMap,
					contextsToRemove);
			}

			return parametersToRead;
		}

		public void ApplyEnvironmentToParameters(
			IHearingAidConfigurationKey hearingAidConfigurationKey,
			RepositoryContainer dataAccess,
			DigitalInstrumentValues destinationParameterValues,
			EnvironmentName environmentName,
			int destinationPresetIndex,
			string destinationPresetContext,
			IHearingAidConfiguration hearingAidConfiguration)
		{
			// Without a map there is nothing to apply, whatever the environment.
			if (_positionMap == null)
			{
				return;
			}

			if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
			{
				// The map is always applied at its true entry, so the destination gets the
				// parameter values of the enabled position.
				const bool enabled = true;

				PositionMapBasedParameterHelper.ApplyPositionMapToParameters(
					_positionMap,
					enabled,
					destinationPresetIndex,
					destinationPresetContext,
					destinationParameterValues);
			}
		}

		public void FetchPositionMaps(
			IReadOnlyDictionary<string, FeatureData> featureData,
			IPresetConfiguration presetConfiguration,
			int sourcePresetIndex,
			EnvironmentName environmentName)
		{
			if (!featureData.ContainsKey(_featureDataKey))
			{
				// If the featureData doesn't contain the key, then it is by definition, not supported.
				_positionMap = null;
				return;
			}

			var positionMapFeatureData = featureData[_featureDataKey];

			// The map is built for the source preset index, while ApplyEnvironmentToParameters
			// retargets it at the destination preset.
			_positionMap = _positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(
				positionMapFeatureData,
				"IsPresetEnabled",
				presetConfiguration,
				sourcePresetIndex);
		}
	}
}
