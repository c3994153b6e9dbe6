/*
 * Ties the shared maximum-applied-volume calculation to the streaming environment. The gain
 * adjustments arrive in the constructor, wait in a private field, and are handed to the inherited
 * AllGainsAdjustments property only when SetUpDependencies runs.
 */
namespace PRINOZO.VirtualFitting.Features.Streaming.Implementation
{
	using System.Collections.Generic;
	using Common.ComponentFramework.Data;
	using Common.Extensions.System;
	using Common.Logging;
	using Framework.Adjustments;
	using Framework.ParameterValueProviders;
	using TeldeLia.Definition.ProductStructures;
	using VirtualFitting.ComponentFramework.Data;
	using VolumeControl.Implementation;

	/// <inheritdoc cref="MaximumAppliedVolumeCalculationBase"/>
	public class StreamingMaximumAppliedVolumeCalculator : MaximumAppliedVolumeCalculationBase
	{
		/// <summary>
		/// Gain adjustments held from construction until SetUpDependencies copies them into the
		/// inherited property.
		/// </summary>
		private readonly IReadOnlyList<IAdjustment<int>> _allGainsAdjustments;

		/// <inheritdoc/>
		public StreamingMaximumAppliedVolumeCalculator(
			IReadOnlyList<IAdjustment<int>> allGainsAdjustments,
			IParameterValueProviderFactory parameterValueProviderFactory,
			IReadOnlyList<IProductChannel> mecoProductChannels,
			ParameterIdentifier maxAppliedVolumeLevelParameterIdentifier,
			Logger logger)
			: base(
				parameterValueProviderFactory,
				mecoProductChannels,
				maxAppliedVolumeLevelParameterIdentifier,
				logger)
		{
			// A null list throws here, at construction, rather than surfacing later when
			// SetUpDependencies assigns it.
			_allGainsAdjustments = allGainsAdjustments.ThrowIfNull(nameof(allGainsAdjustments));
		}

		/// <inheritdoc/>
		protected override void SetUpDependencies()
		{
			// Each call publishes the same stored list reference again.
			AllGainsAdjustments = _allGainsAdjustments;
		}

		/// <inheritdoc/>
		protected override EnvironmentName CurrentEnvironment => EnvironmentName.Streaming;
	}
}
