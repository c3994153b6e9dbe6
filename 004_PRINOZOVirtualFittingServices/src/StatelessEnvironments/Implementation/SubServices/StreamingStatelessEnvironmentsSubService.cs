/*
 * Stateless environment sub-service for a preset's streaming equalizer gain. FetchPositionMaps
 * takes the first parameter definition of the PresetStreamingEqualizerGain adjustment from the
 * Streaming feature data. GetParametersToRead asks for that parameter of the source preset, and
 * ApplyEnvironmentToParameters resets it to three zero gains in the destination preset. The
 * definition is kept in a field, so FetchPositionMaps must run first. When the feature, its
 * adjustment dictionary or the adjustment is missing, the field is null; GetParametersToRead then
 * returns an empty list and ApplyEnvironmentToParameters changes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
	public class StreamingStatelessEnvironmentsSubService : IStatelessEnvironmentsSubService
	{
		/// <summary>
		/// Null until FetchPositionMaps finds the equalizer gain definition.
		/// </summary>
		private PositionMapDataParameter _eqPositionMapDataParameter;

		public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(
			IHearingAidConfigurationKey hearingAidConfigurationKey,
			RepositoryContainer dataAccess,
			EnvironmentName environmentName,
			int sourcePresetIndex,
			string sourcePresetContext,
			IList<string> contextsToRemove)
		{
			var parametersToRead = new List<ParameterIdentifier>();

			if (_eqPositionMapDataParameter == null
				|| !StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
			{
				return parametersToRead;
			}
				
			parametersToRead.Add(_eqPositionMapDataParameter.CreateParameterIdentifierForPresetAdjustment(sourcePresetIndex));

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
			if (_eqPositionMapDataParameter == null)
			{
				return;
			}

			if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
			{
				// A default value of list[3] of double with initial values to 0.
				var listOfThreeDoubleZero = Enumerable.Repeat((double)0, 3).AsReadOnlyList();

				var destinationParameterIdentifier = _eqPositionMapDataParameter.CreateParameterIdentifierForPresetAdjustment(destinationPresetIndex);

				// The reset is written only when the destination values already hold this
				// parameter, so no new entry is added.
				if (destinationParameterValues.ContainsKey(destinationParameterIdentifier))
				{
					destinationParameterValues[destinationParameterIdentifier] = listOfThreeDoubleZero;
				}
			}
		}

		public void FetchPositionMaps(
			IReadOnlyDictionary<string, FeatureData> featureData,
			IPresetConfiguration presetConfiguration,
			int sourcePresetIndex,
			EnvironmentName environmentName)
		{
			// Cleared first, so a failed lookup leaves no definition from an earlier fetch behind.
			_eqPositionMapDataParameter = null;

			if (!featureData.TryGetValue("Streaming", out var streamingFeatureData)
				|| streamingFeatureData.AdjustmentDataDictionary == null
				|| !streamingFeatureData.AdjustmentDataDictionary.TryGetValue("PresetStreamingEqualizerGain", out var eqGainAdjustmentData))
			{
				return;
			}

			// Only the first definition is used; the field stays null when there is no position
			// map data or no definitions.
			_eqPositionMapDataParameter = eqGainAdjustmentData.PositionMapData?.ParameterDefinitions?.FirstOrDefault();
		}
	}
}
