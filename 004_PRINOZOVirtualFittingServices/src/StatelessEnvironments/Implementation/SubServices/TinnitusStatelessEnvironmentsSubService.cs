/*
 * Stateless environment sub-service for tinnitus settings. FetchPositionMaps builds string-based
 * position maps for the stimulus mode and for the rate of stimulus modulation from the Tinnitus
 * feature data of the source preset. GetParametersToRead asks for the source preset's subband
 * shaping parameter plus the parameters of both maps. ApplyEnvironmentToParameters picks a default
 * stimulus mode for the environment and writes that mode's values into the destination preset.
 * Both maps live in fields, so FetchPositionMaps must run first; a missing Tinnitus key sets both
 * maps to null.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
	public class TinnitusStatelessEnvironmentsSubService : IStatelessEnvironmentsSubService
	{
		private const string _positionMapKey = "Tinnitus";

		private readonly IPositionMapFactory _positionMapFactory;

		/// <summary>
		/// Set by FetchPositionMaps; this is the only map that ApplyEnvironmentToParameters writes
		/// from.
		/// </summary>
		private IPositionMap<TinnitusStimulusMode> _stimulusModePositionMap;
		/// <summary>
		/// Used here only to extend the list of parameters to read.
		/// </summary>
		private IPositionMap<TinnitusModulation> _modulationPositionMap;

		public TinnitusStatelessEnvironmentsSubService(IPositionMapFactory positionMapFactoryOverride = null)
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

			if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
			{
				// Tinnitus parameters in HI2
				parametersToRead.Add(new ParameterIdentifier(sourcePresetContext, "TinnitusTherapySubBandShaping"));

				// Parameters for Virtual Fitting
				parametersToRead.AddIfSupported(_stimulusModePositionMap, contextsToRemove);
				parametersToRead.AddIfSupported(_modulationPositionMap, contextsToRemove);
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
			// Without a stimulus mode map nothing is applied, even if a modulation map exists.
			if (_stimulusModePositionMap == null)
			{
				return;
			}

			// The environment is not checked here directly; it only feeds the default-mode lookup,
			// and a null result leaves the destination unchanged.
			var stimulusMode = TinnitusEnvironmentsSubService.GetDefaultTinnitusStimulusMode(
				environmentName,
				_stimulusModePositionMap);

			if (stimulusMode != null)
			{
				PositionMapBasedParameterHelper.ApplyPositionMapToParameters(
					_stimulusModePositionMap,
					stimulusMode,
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
			if (!featureData.ContainsKey(_positionMapKey))
			{
				// If the featureData doesn't contain the key, then it is by definition, not supported.
				_stimulusModePositionMap = null;
				_modulationPositionMap = null;
				return;
			}

			// Both maps come from this one feature data entry, each under its own adjustment name
			// and for the source preset index.
			var positionMapFeatureData = featureData[_positionMapKey];

			// Data for Virtual Fittings.
			_stimulusModePositionMap = _positionMapFactory.CreateStringBasedPositionMapIfExists<TinnitusStimulusMode>(
				positionMapFeatureData,
				"TinnitusStimulusMode",
				presetConfiguration,
				sourcePresetIndex);

			_modulationPositionMap = _positionMapFactory.CreateStringBasedPositionMapIfExists<TinnitusModulation>(
				positionMapFeatureData,
				"RateOfStimulusModulation",
				presetConfiguration,
				sourcePresetIndex);
		}
	}
}
